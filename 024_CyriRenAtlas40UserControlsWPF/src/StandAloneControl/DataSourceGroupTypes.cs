using System.Collections.Generic;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    /// <summary>
    /// What changed in the data source designer's groups.
    /// </summary>
    public enum GroupOperations
    {
        Insert,
        Delete,
        Rename,
        MoveUp,
        MoveDown,
        CollectionChanged
    }

    /// <summary>
    /// A group of data sources or a sub-group of a group.
    /// </summary>
    public enum GroupTypes
    {
        Group,
        SubGroup
    }

    /// <summary>
    /// What changed in the data source designer's data sources.
    /// </summary>
    public enum DataSourceOperations
    {
        Insert,
        Delete
    }

    /// <summary>
    /// Outcome of adding a data source to the designer.
    /// </summary>
    public enum DataSourceDesignerInsertResult
    {
        OK,
        Invalid,
        AlreadyExists,
        ServiceFaulted
    }

    /// <summary>
    /// Asked before a group is renamed; true when the new name may be used.
    /// </summary>
    public delegate bool CanRenameGroupDelegate(string groupName, string newGroupName);

    /// <summary>
    /// Asked before a sub-group is renamed; true when the new name may be used.
    /// </summary>
    public delegate bool CanRenameSubGroupDelegate(string groupName, string subGroupName, string newSubGroupName);

    /// <summary>
    /// A group and its sub-groups, each of which the user can tick as a default group.
    /// </summary>
    public class SubGroupSelection
    {
        private readonly List<SubGroupSelectable> _subGroups = new List<SubGroupSelectable>();

        public SubGroupSelection(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; private set; }

        public List<SubGroupSelectable> SubGroups
        {
            get { return _subGroups; }
        }
    }

    /// <summary>
    /// A sub-group the user can tick.
    /// </summary>
    public class SubGroupSelectable
    {
        public SubGroupSelectable(string groupName, string subGroupName)
        {
            GroupName = groupName;
            SubGroupName = subGroupName;
        }

        public string GroupName { get; private set; }

        public string SubGroupName { get; private set; }

        public bool IsSelected { get; set; }
    }
}
