/*
 * Holds the selection snapshots of one data source, split into four groups keyed by query type:
 * table, report, form and selection form. The constructor builds each group with a back-reference
 * to this object and GroupListChanged as its handler. It exposes the groups both as a dictionary
 * and as a binding list copied from it. AddSnapShot looks up the group for a query type, wraps the
 * item and adds it there. IsEmpty is recomputed across all groups whenever a group reports an
 * added or deleted item, and it raises PropertyChanged so bound UI can follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    //Wrapper class for list so that list can be updated with modified items
    public class SelectionSnapShotDataSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Built once from the dictionary values, so later replacements in the dictionary would not
        /// appear in this list.
        /// </summary>
        private readonly AtlasBindingList<SelectionSnapShotGroup> _snapshotGroups;
        /// <summary>
        /// Starts true before any snapshot is added.
        /// </summary>
        private bool _isEmpty = true;

        public DataSource DataSource { get; set; }
        private readonly Dictionary<QueryType, SelectionSnapShotGroup> _snapshotGroupsDictionary = new Dictionary<QueryType, SelectionSnapShotGroup>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSource">The AxDataSource belonging to the selection</param>
        public SelectionSnapShotDataSource(DataSource dataSource)
        {
            DataSource = dataSource;
            _snapshotGroupsDictionary[QueryType.Table] = new SelectionSnapShotGroup(
                QueryType.Table, this, GroupListChanged);
            _snapshotGroupsDictionary[QueryType.Report] = new SelectionSnapShotGroup(
                QueryType.Report, this, GroupListChanged);
            _snapshotGroupsDictionary[QueryType.Form] = new SelectionSnapShotGroup(
                QueryType.Form, this, GroupListChanged);
            _snapshotGroupsDictionary[QueryType.SelectionForm] = new SelectionSnapShotGroup(
                QueryType.SelectionForm, this, GroupListChanged);
            _snapshotGroups = new AtlasBindingList<SelectionSnapShotGroup>(
                new List<SelectionSnapShotGroup>(_snapshotGroupsDictionary.Values));
        }

        /// <summary>
        /// Handler given to every group. Only additions and deletions can change emptiness, so
        /// other change kinds leave IsEmpty untouched.
        /// </summary>
        private void GroupListChanged(object sender, ListChangedEventArgs e)
        {
            if ((e.ListChangedType == ListChangedType.ItemAdded) ||
                (e.ListChangedType == ListChangedType.ItemDeleted))
            {
                // Check if snapshots are empty
                bool snapshotsAreEmpty = true;
                // Scans the groups and stops at the first non-empty one. If all four are empty,
                // the flag becomes true.
                foreach (SelectionSnapShotGroup snapshotGroup in _snapshotGroupsDictionary.Values)
                {
                    if (!snapshotGroup.IsEmpty)
                    {
                        snapshotsAreEmpty = false;
                        break;
                    }
                }
                // The setter raises PropertyChanged on every add or delete, even when the value
                // stays the same.
                IsEmpty = snapshotsAreEmpty;
            }
        }

        /// <summary>
        /// Determines wheter snapshots are empty
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
            set
            {
                _isEmpty = value;
                NotifyPropertyChanged("IsEmpty");
            }
        }

        /// <summary>
        /// Snapshots organized by Query type
        /// </summary>
        public Dictionary<QueryType, SelectionSnapShotGroup> SnapShotGroups
        {
            get
            {
                return _snapshotGroupsDictionary;
            }
        }

        /// <summary>
        /// Snapshot groups wrapped in BindingList
        /// </summary>
        public AtlasBindingList<SelectionSnapShotGroup> SnapShotGroupList
        {
            get
            {
                return _snapshotGroups;
            }
        }

        /// <summary>
        /// Add SnapShotItem to the Selection 
        /// </summary>
        /// <param name="snapShotItem">Contains a field and its modified properties</param>
        /// <param name="queryType"></param>
        /// <returns>Instance of the inserted object, this is usefull in deleting the object from the snapshot</returns>
        public SelectionSnapShot AddSnapShot(SnapShotItem snapShotItem, QueryType queryType)
        {
            // The indexer throws KeyNotFoundException for any query type other than the four
            // created in the constructor.
            SelectionSnapShotGroup selectionSnapShotGroup =
                SnapShotGroups[queryType];
            SelectionSnapShot selectionSnapShot =
                new SelectionSnapShot(snapShotItem, queryType, selectionSnapShotGroup);
            selectionSnapShotGroup.AddSnapShot(selectionSnapShot);
            // The returned wrapper is what a caller keeps in order to remove this snapshot from
            // its group later.
            return selectionSnapShot;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String propertyName)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
