/*
 * Groups snapshots by query type and data source, and links each snapshot back to its group. A
 * group owns a binding list of snapshots and sends that list's change notifications to the handler
 * given at construction.
 */
using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// The snapshots of a data source taken for one kind of query.
    /// </summary>
    public class SelectionSnapShotGroup
    {
        private readonly AtlasBindingList<SelectionSnapShot> _snapShots = new AtlasBindingList<SelectionSnapShot>();

        public SelectionSnapShotGroup(QueryType queryType, SelectionSnapShotDataSource dataSource, ListChangedEventHandler listChanged)
        {
            QueryType = queryType;
            DataSource = dataSource;
            // Subscribed before any snapshot is added, so the handler sees every addition made
            // through AddSnapShot.
            _snapShots.ListChanged += listChanged;
        }

        public QueryType QueryType { get; private set; }

        public SelectionSnapShotDataSource DataSource { get; private set; }

        public AtlasBindingList<SelectionSnapShot> SnapShots
        {
            get { return _snapShots; }
        }

        public bool IsEmpty
        {
            // Reads the list count, so it also reflects changes made directly through SnapShots.
            get { return _snapShots.Count == 0; }
        }

        public void AddSnapShot(SelectionSnapShot snapShot)
        {
            _snapShots.Add(snapShot);
        }
    }

    /// <summary>
    /// One snapshot in a group.
    /// </summary>
    public class SelectionSnapShot
    {
        /// <summary>
        /// The query type is stored apart from the group's own and is not checked against it.
        /// </summary>
        public SelectionSnapShot(SnapShotItem snapShotItem, QueryType queryType, SelectionSnapShotGroup group)
        {
            SnapShotItem = snapShotItem;
            QueryType = queryType;
            Group = group;
        }

        public SnapShotItem SnapShotItem { get; private set; }

        public QueryType QueryType { get; private set; }

        public SelectionSnapShotGroup Group { get; private set; }
    }
}
