/*
 * Presents the pivot's fields as a single flat level. Each field info becomes a direct child of
 * one root container, with no nesting and no grouping of fields into folders.
 */
using System.Collections.Generic;
using System.Linq;
using Telerik.Pivot.Core.Fields;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    public class FlatFieldDescriptionsProvider : LocalDataSourceFieldDescriptionsProvider
    {
        protected override ContainerNode GetFieldDescriptionHierarchy(IEnumerable<IPivotFieldInfo> fieldInfos)
        {
            var rootNode = new ContainerNode("Root", ContainerNodeRole.Other);
            foreach (var fieldNode in fieldInfos.Select(f => new FieldInfoNode(f)))
                rootNode.Children.Add(fieldNode);

            return rootNode;
        }
    }
}
