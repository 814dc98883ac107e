// Stand-in for Telerik UI for WPF pivot engine (Telerik.Pivot.Core.Fields): the fields a pivot's
// items offer (the columns of a data view or the properties of an item) as a tree of nodes for a
// field list.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Telerik.Pivot.Core.Fields
{
    public enum ContainerNodeRole
    {
        Folder,
        Other,
        Selectable
    }

    public interface IPivotFieldInfo
    {
        string Name { get; }

        string DisplayName { get; }
    }

    public class PropertyFieldInfo : IPivotFieldInfo
    {
        public PropertyFieldInfo(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }
    }

    public class ContainerNode
    {
        public ContainerNode(string name, ContainerNodeRole role)
        {
            Name = name;
            Role = role;
            Children = new Collection<ContainerNode>();
        }

        public string Name { get; private set; }

        public ContainerNodeRole Role { get; private set; }

        public Collection<ContainerNode> Children { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class FieldInfoNode : ContainerNode
    {
        public FieldInfoNode(IPivotFieldInfo fieldInfo)
            : base(fieldInfo.DisplayName, ContainerNodeRole.Selectable)
        {
            FieldInfo = fieldInfo;
        }

        public IPivotFieldInfo FieldInfo { get; private set; }
    }

    public class LocalDataSourceFieldDescriptionsProvider
    {
        public ContainerNode GetDescriptionsData(IEnumerable itemsSource)
        {
            return GetFieldDescriptionHierarchy(GetFieldInfos(itemsSource));
        }

        protected virtual ContainerNode GetFieldDescriptionHierarchy(IEnumerable<IPivotFieldInfo> fieldInfos)
        {
            var root = new ContainerNode("Root", ContainerNodeRole.Other);
            foreach (var info in fieldInfos)
            {
                var folder = new ContainerNode(info.DisplayName, ContainerNodeRole.Folder);
                folder.Children.Add(new FieldInfoNode(info));
                root.Children.Add(folder);
            }
            return root;
        }

        private static IEnumerable<IPivotFieldInfo> GetFieldInfos(IEnumerable itemsSource)
        {
            var view = itemsSource as DataView;
            if (view != null)
                return view.Table.Columns.Cast<DataColumn>().Select(c => (IPivotFieldInfo)new PropertyFieldInfo(c.ColumnName, c.Caption)).ToList();
            var first = itemsSource == null ? null : itemsSource.Cast<object>().FirstOrDefault();
            if (first == null)
                return new List<IPivotFieldInfo>();
            return TypeDescriptor.GetProperties(first).Cast<PropertyDescriptor>()
                .Select(p => (IPivotFieldInfo)new PropertyFieldInfo(p.Name, p.DisplayName)).ToList();
        }
    }
}
