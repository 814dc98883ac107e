/*
 * Groups pivot rows by a DataRow column. The group names are FormatObjects, which keep the raw
 * value for sorting and equality and apply StringFormat only when shown.
 */
using System;
using System.Data;
using Telerik.Pivot.Core;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    public class FormatPropertyGroupDescription : PropertyGroupDescriptionBase
    {
        public string StringFormat { get; set; }

        /// <summary>
        /// Instances created for cloning start with the "d" format, and CloneOverride then copies
        /// the source's format over it.
        /// </summary>
        protected override Cloneable CreateInstanceCore()
        {
            return new FormatPropertyGroupDescription
            {
                StringFormat = "d"
            };
        }

        protected override void CloneOverride(Cloneable source)
        {
            var sourceGroupDescription = source as FormatPropertyGroupDescription;
            if (sourceGroupDescription != null)
            {
                this.StringFormat = sourceGroupDescription.StringFormat;
            }
        }

        protected override object GroupNameFromItem(object item, int level)
        {
            var row = item as DataRow;
            // An item that is not a DataRow, or a cell value that is not IComparable, yields a
            // null group name.
            IComparable c = row?[PropertyName] as IComparable;

            if (c != null) return new FormatObject(c, StringFormat);

            return null;
        }
    }
}
