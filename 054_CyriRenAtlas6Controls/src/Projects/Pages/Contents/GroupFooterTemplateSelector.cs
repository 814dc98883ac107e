/*
 * Builds a footer template for each group of a Telerik grid. It shows the group's name followed by
 * Total, formatted with the grouping column's DataFormatString when there is one. The group's
 * nesting depth picks the group descriptor. Each call returns a fresh sealed template holding one
 * TextBlock, and when any lookup fails the returned template is empty.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    public class GroupFooterTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Counts ancestors to get the nesting depth: a top-level group is 0, a group inside one
        /// parent is 1, and so on. The depth doubles as the index into the grid's GroupDescriptors.
        /// </summary>
        private static int GetGroupIndex(QueryableCollectionViewGroup group)
        {
            if (group.ParentGroup == null)
                return 0;

            return GetGroupIndex(group.ParentGroup as QueryableCollectionViewGroup) + 1;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var dataTemplate = new DataTemplate();
            // Casting a null container gives null, which the check below turns into an empty
            // template.
            var gridViewGroupFooterCell = (GridViewGroupFooterCell)container;
            if (gridViewGroupFooterCell != null)
            {
                var gridViewGroupFooterRow = gridViewGroupFooterCell.ParentRow as GridViewGroupFooterRow;
                if (gridViewGroupFooterRow?.Group is System.Windows.Data.CollectionViewGroup
                    && gridViewGroupFooterRow.GridViewDataControl != null)
                {
                    var groups = gridViewGroupFooterRow.GridViewDataControl.GroupDescriptors;
                    var queryableGroup = (QueryableCollectionViewGroup)gridViewGroupFooterRow.Group;
                    var groupIndex = GetGroupIndex(queryableGroup);
                    // Guards against a depth that has no matching descriptor, which leaves the
                    // template empty.
                    if (groupIndex >= 0 && groupIndex < groups.Count)
                    {
                        var descriptor = groups[groupIndex] as ColumnGroupDescriptor;
                        // Without a ColumnGroupDescriptor or a format string, the raw group name
                        // is shown.
                        object header = queryableGroup.Name;
                        if (descriptor != null)
                        {
                            var column = descriptor.Column as Telerik.Windows.Controls.GridViewDataColumn;
                            if (column != null && !String.IsNullOrEmpty(column.DataFormatString))
                                header = FormatValue(column.DataFormatString, header);
                        }
                        // For a group named East this gives East Total. A null name formats as
                        // empty, and Trim leaves just Total.
                        var text = string.Format("{0} Total", header).Trim();
                        var textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                        textBlockFactory.SetValue(TextBlock.TextProperty, text);
                        dataTemplate.VisualTree = textBlockFactory;
                        // Sealing makes the template read-only before the grid uses it.
                        dataTemplate.Seal();
                    }
                }
            }
            return dataTemplate;
        }

           /// <summary>
           /// Accepts either a full composite format or a bare specifier. C2 has no {0...}
           /// placeholder and is wrapped to {0:C2}, while {0:C2} each is used as is. If
           /// string.Format throws, the unformatted value is returned.
           /// </summary>
           private static object FormatValue(string format, Object value)
           {
               try
               {
                   if (!string.IsNullOrEmpty(format))
                   {
                       if (!Regex.IsMatch(format, "\\{0[^}]*?\\}"))
                           format = string.Format("{{0:{0}}}", format);
                       value = string.Format(format, value);
                   }
                   return value;
               }
               catch (Exception)
               {
                   return value;
               }
           }
    }
}
