/*
 * Keeps the editable state of data source settings: a DataTable with one row per data source and
 * one column per group, plus an ordered dictionary from each group name to its list of subgroup
 * names. LoadDataSourceSettings must run first, since it supplies the table and adds the fixed
 * columns; it fills groups and rows with group notifications and the Modified event muted. The
 * public edit methods then change groups, subgroups, labels and rows, keep table columns and
 * dictionary keys in step, raise change events and set IsModified. GenerateDataSourceSettings
 * reads the table and dictionary back into a new AtlasDataSourceSettings.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Data;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.Common;
using System.ServiceModel;
#endregion

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class DataSourceSettingsModel
    {
        #region Constant string
        /// <summary>
        /// Names of the fixed table columns; every other column is a group whose cell holds that
        /// row's subgroup name.
        /// </summary>
        public static string DS_ISVALID = "IsValid";
        public static string DS_ID = "Id";
        public static string DS_NAME = "Name";
        public static string DS_LABEL = "Label";
        public static string DS_TYPE = "Type";
        #endregion

        #region Private class members
        /// <summary>
        /// Supplied by LoadDataSourceSettings and filled in place; it is null before that call, so
        /// members that touch it need that call first.
        /// </summary>
        private DataTable _dataTable;
        private ClientServiceResilientProxy _client;
        private bool _isModified;
        private bool _isValid;
        /// <summary>
        /// Entries matching the rows, found by exact name through GetDataSourceEntry;
        /// GenerateDataSourceSettings updates and returns these same objects.
        /// </summary>
        private readonly List<DataSourceEntry> _dataSources = new List<DataSourceEntry>();
        /// <summary>
        /// Group name to AtlasBindingList&lt;string&gt; of subgroup names; key order is the group
        /// order used by the move, sort and generate methods, and keys mirror the group columns of
        /// the table.
        /// </summary>
        private OrderedDictionary _groups = new OrderedDictionary();
        private event EventHandler<GroupChangedEventArgs> _groupChanged;
        private event EventHandler<GroupChangedEventArgs> _subGroupChanged;
        private event EventHandler<DataSourceChangedEventArgs> _dataSourceChanged;
        private event EventHandler _dataSourceSettingsInitialized;
        private event RoutedEventHandler _modified;
        /// <summary>
        /// While true, the name-taking group and subgroup notify helpers raise nothing; the
        /// parameterless overloads ignore it.
        /// </summary>
        private bool _groupNotificationsDisabled = false;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// The proxy is used only to validate data sources when they are inserted.
        /// </summary>
        public DataSourceSettingsModel(ClientServiceResilientProxy client)
        {
            _client = client;
        }
        #endregion

        #region Public class properties
        public bool IsValid
        {
            get { return _isValid; }
            private set { _isValid = value; }
        }

        public bool IsModified
        {
            get { return _isModified; }
            // Raises Modified on every assignment, even when the value does not change.
            set
            {
                _isModified = value;
                if (_modified != null)
                {
                    _modified(this, new RoutedEventArgs());
                }
            }
        }

        public event EventHandler<GroupChangedEventArgs> GroupChanged
        {
            add { this._groupChanged += value; }
            remove { this._groupChanged -= value; }
        }

        public event EventHandler<GroupChangedEventArgs> SubGroupChanged
        {
            add { this._subGroupChanged += value; }
            remove { this._subGroupChanged -= value; }
        }

        public event EventHandler<DataSourceChangedEventArgs> DataSourceChanged
        {
            add { this._dataSourceChanged += value; }
            remove { this._dataSourceChanged -= value; }
        }

        public event EventHandler DataSourceSettingsInitialized
        {
            add { this._dataSourceSettingsInitialized += value; }
            remove { this._dataSourceSettingsInitialized -= value; }
        }

        public event RoutedEventHandler Modified
        {
            add { this._modified += value; }
            remove { this._modified -= value; }
        }

        public OrderedDictionary Groups
        {
            get
            {
                return this._groups;
            }
            // The setter swaps the dictionary without touching the table columns that the other
            // methods expect to mirror its keys.
            set
            {
                _groups = value;
            }
        }
        #endregion

        #region Public class methods

        public void LoadDataSourceSettings(string connectionName, AtlasDataSourceSettings dataSourceSettings, DataTable dataTable)
        {
            // Handlers are detached so the many IsModified = true assignments during loading raise
            // nothing; they are restored at the end, and the final IsModified = false raises
            // Modified exactly once.
            RoutedEventHandler temp = this._modified;
            this._modified = null;

            this.Groups.Clear();
            this._dataTable = dataTable;
            _dataSources.Clear();
            // reset the data table
            _dataTable.Clear();
            // Clear removes rows but not columns, so the table passed in must not already hold
            // these names or Columns.Add throws; columns added by name alone hold strings, so the
            // id and the validity flag are stored as text.
            _dataTable.Columns.Add(DS_ISVALID);
            _dataTable.Columns.Add(DS_ID);
            _dataTable.Columns.Add(DS_NAME);
            _dataTable.Columns.Add(DS_LABEL);
            _dataTable.Columns.Add(DS_TYPE);

            //disable notifications
            _groupNotificationsDisabled = true;
            // Groups are inserted before rows so each group column exists when InsertDataSource
            // writes subgroup values.
            foreach (AtlasGroupId group in dataSourceSettings.Groups)
            {
                InsertGroup(group.Id);
                foreach (string subGroup in group.SubGroups)
                {
                    InsertSubGroup(group.Id, subGroup);
                }
            }

            // Insert results are not checked, so entries that are invalid, duplicated or hit a
            // service fault are simply left out of the table.
            PopulateDataTable(connectionName, dataSourceSettings.DataSources);

            //re-enable notifications
            _groupNotificationsDisabled = false;
            // Raised after the flag is cleared, so a subscriber can rebuild its view from the
            // finished Groups and table.
            NotifyDataSourceSettingsInitialized();

            this._modified = temp;
            this.IsModified = false;
        }

        public AtlasDataSourceSettings GenerateDataSourceSettings()
        {
            AtlasDataSourceSettings dataSourceSettings = new AtlasDataSourceSettings();
            // Groups are written in dictionary order, each with a copy of its current subgroup
            // list.
            foreach (string key in Groups.Keys)
            {
                AtlasGroupId newGroup = new AtlasGroupId();
                newGroup.Id = key;
                newGroup.SubGroups.AddRange((AtlasBindingList<string>)this.Groups[key]);
                dataSourceSettings.Groups.Add(newGroup);
            }
            // Row order gives the order of the returned data sources.
            foreach (DataRow dataRow in _dataTable.Rows)
            {
                string name = dataRow[DS_NAME] as string;
                string label = dataRow[DS_LABEL] as string;
                string type = dataRow[DS_TYPE] as string;
                int id;
                // Text that does not parse as an integer leaves id at 0.
                int.TryParse((string)dataRow[DS_ID], out id);

                // A row with no matching entry gets a new one, which is also kept in _dataSources
                // for later calls.
                DataSourceEntry dataSourceEntry = GetDataSourceEntry(name);
                if (dataSourceEntry == null)
                {
                    dataSourceEntry = new DataSourceEntry();
                    dataSourceEntry.Name = name;
                    _dataSources.Add(dataSourceEntry);
                }

                dataSourceEntry.Label = label;
                dataSourceEntry.Type = type;
                dataSourceEntry.Id = id;
                dataSourceSettings.DataSources.Add(dataSourceEntry);
                // Group assignments are rebuilt from the row, one per group key; an empty cell
                // gives a DataSourceGroup with a null subgroup, because as string turns DBNull
                // into null.
                dataSourceEntry.Groups.Clear();
                foreach (string key in Groups.Keys)
                {
                    string subGroup = dataRow[key] as string;
                    DataSourceGroup group = new DataSourceGroup(key, subGroup);
                    dataSourceEntry.Groups.Add(group);
                }
            }
            return dataSourceSettings;
        }

        public void PopulateDataTable(string connectionName, IEnumerable<DataSourceEntry> dataSources)
        {
            foreach (var dataSource in dataSources)
            {
                this.InsertDataSource(connectionName, dataSource);
            }
        }

        /// <summary>
        /// Returns ServiceFaulted when the lookup faults, Invalid when the name is null or unknown,
        /// AlreadyExists when a row has the same name ignoring case, and otherwise adds a row and
        /// returns OK; validity is checked before duplicates, so an unknown name matching a row
        /// reports Invalid.
        /// </summary>
        public DataSourceDesignerInsertResult InsertDataSource(string connectionName, DataSourceEntry datasource)
        {
            Aot aot = null;
            bool isValid;

            try
            {
                isValid = IsDatasourceValid(_client, connectionName, datasource.Name, out aot);
            }
            catch (ArgumentNullException)
            {
                isValid = false;
            }
            catch (FaultException)
            {
                // Other exceptions from the lookup are logged in IsDatasourceValid and propagate
                // to the caller.
                return DataSourceDesignerInsertResult.ServiceFaulted;
            }

            //Check if duplicate datasource entry already exists
            bool datasourceAlreadyExists = false;
            // Example: an existing row named Orders blocks inserting ORDERS.
            foreach (DataRow dr in _dataTable.Rows)
            {
                string name = dr[DS_NAME] as string;
                if (!(string.IsNullOrEmpty(name)))
                {
                    if (name.Equals(datasource.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        datasourceAlreadyExists = true;
                        break;
                    }
                }
            }
            if (!isValid)
            {
                return DataSourceDesignerInsertResult.Invalid;
            }
            if (datasourceAlreadyExists)
            {
                return DataSourceDesignerInsertResult.AlreadyExists;
            }

            DataRow newRow = _dataTable.NewRow();
            newRow[DS_ISVALID] = isValid;
            newRow[DS_ID] = aot.Id;
            // The stored name comes from the service result, not the requested entry, so its
            // casing may differ from datasource.Name.
            newRow[DS_NAME] = aot.Attributes["Name"];
            newRow[DS_LABEL] = datasource.Label;
            newRow[DS_TYPE] = aot.DsType.ToString();
            // Each group of the entry gets a column if missing, raising a group notification
            // unless muted, and a non-empty subgroup is written to the row; the subgroup is not
            // added to that group's subgroup list.
            foreach (DataSourceGroup group in datasource.Groups)
            {
                string key = group.Id;
                string subGroup = group.Group;
                this.InsertGroup(key);
                if (!string.IsNullOrEmpty(subGroup))
                {
                    this.SetDataSourceSubGroup(newRow, key, subGroup);
                }
            }      
            
            // Row and entry are added only after every early return, so a rejected insert leaves
            // the table, columns and list unchanged.
            _dataTable.Rows.Add(newRow);
            _dataSources.Add(datasource);
            IsModified = true;
            return DataSourceDesignerInsertResult.OK;
        }

        /// <summary>
        /// A null name throws ArgumentNullException; otherwise the result is true when AotByName
        /// returns an object, which is also handed back through aot, and service exceptions are
        /// logged and rethrown unchanged.
        /// </summary>
        public static bool IsDatasourceValid(ClientServiceResilientProxy client, string connectionName, string datasourceName, out Aot aot)
        {
            if (datasourceName == null)
            {
                throw new ArgumentNullException("Invalid datasource name");
            }

            try
            {
                aot = client.AotByName(connectionName, datasourceName);
            }
            catch (System.Exception ex)
            {
                AtlasEventLog.Write("Failed to retrieve datasource", ex);
                throw;
            }
            return aot != null;
        }

        /// <summary>
        /// Removes the first row whose name matches exactly and case-sensitively, unlike the
        /// duplicate check in InsertDataSource, together with its entry; an unknown name changes
        /// nothing and leaves IsModified alone.
        /// </summary>
        public void DeleteDataSource(string dataSourceName)
        {
            foreach (DataRow dr in _dataTable.Rows)
            {
                string name = dr[DS_NAME] as string;
                if (!(string.IsNullOrEmpty(name)))
                {
                    if (name.Equals(dataSourceName))
                    {
                        DataSourceEntry dataSourceEntry = GetDataSourceEntry(dataSourceName);
                        _dataSources.Remove(dataSourceEntry);
                        // The loop stops right after Delete, so the row collection is not
                        // enumerated further once it has changed.
                        dr.Delete();
                        IsModified = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The group column must exist and subgroup must not be null; IsModified is set only when
        /// the cell value actually changes.
        /// </summary>
        public void SetDataSourceSubGroup(DataRow dataRow, string group, string subgroup)
        {
            if (!subgroup.Equals(dataRow[group]))
            {
                dataRow[group] = subgroup;
                IsModified = true;
            }
        }

        /// <summary>
        /// Only the first row whose name equals dataSourceName exactly is considered; writing the
        /// same subgroup again leaves IsModified alone.
        /// </summary>
        public void SetDataSourceSubGroup(string dataSourceName, string group, string subgroup)
        {
            foreach (DataRow dr in _dataTable.Rows)
            {
                if (dr[DS_NAME].Equals(dataSourceName))
                {
                    if (subgroup.Equals(dr[group]))
                    {
                        break;
                    }  
                    dr[group] = subgroup;
                    IsModified = true;
                    break;
                }
            }
        }

        /// <summary>
        /// A null row is ignored; label must not be null because Equals is called on it.
        /// </summary>
        public void SetDataSourceLabel(DataRow dataRow, string label)
        {
            if (dataRow != null)
            {
                if (!label.Equals(dataRow[DS_LABEL]))
                {
                    dataRow[DS_LABEL] = label;
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// Inserts a new group into the group dictionary and as a column into the datasource data table,
        /// </summary>
        public bool InsertGroup(string group)
        {
            bool isInserted = false;
            // Presence is judged by table columns, not the dictionary, so a group named like a
            // fixed column such as Name counts as existing and returns false.
            if (!_dataTable.Columns.Contains(group))
            {
                _dataTable.Columns.Add(group);
                this._groups[group] = new AtlasBindingList<string>();
                NotifyGroupChanged(group, null, GroupOperations.Insert);
                isInserted = true;
                IsModified = true;
            }
            return isInserted;
        }
        /// <summary>
        /// Deletes a group from the group dictionary and as a column from the datasource data table.
        /// </summary>
        public bool DeleteGroup(string group)
        {
            bool isDeleted = false;
            if (_dataTable.Columns.Contains(group))
            {
                // Dropping the column discards every row's subgroup value for this group.
                _dataTable.Columns.Remove(group);
                this._groups.Remove(group);
                NotifyGroupChanged(group, null, GroupOperations.Delete);
                isDeleted = true;
                IsModified = true;
            }
            return isDeleted;
        }
        /// <summary>
        /// Changes the name of a datasource group.
        /// </summary>
        public bool RenameGroup(string oldGroup, string newGroup)
        {
            bool isRenamed = false;
            bool containsOldCol = _dataTable.Columns.Contains(oldGroup);
            bool containsNewCol = _dataTable.Columns.Contains(newGroup);
            // Fails when the new name is already a column. Example: groups A, B, C with B renamed
            // to X become A, X, C; the column keeps its cells and the dictionary entry is
            // reinserted at the same index.
            if (containsOldCol && !containsNewCol)
            {
                DataColumn column = _dataTable.Columns[oldGroup];
                column.ColumnName = newGroup;
                int index = 0;
                AtlasBindingList<string> value = null;
                foreach (DictionaryEntry entry in this._groups)
                {
                    if (((string)entry.Key).Equals(oldGroup))
                    {
                        value = (AtlasBindingList<string>)entry.Value;
                        break;
                    }
                    index++;
                }
                if (index >= 0 && value != null)
                {
                    this._groups.RemoveAt(index);
                    this._groups.Insert(index, newGroup, value);
                    NotifyGroupChanged(oldGroup, newGroup, GroupOperations.Rename);
                    isRenamed = true;
                    IsModified = true;
                }
            }
            return isRenamed;
        }
        /// <summary>
        /// Inserts a subGroup into the Group dictionary
        /// </summary>
        public void InsertSubGroup(string group, string subGroup)
        {
            // The group must already be a key, otherwise the cast yields null and Contains throws;
            // a subgroup already in the list is ignored.
            bool containsSubGroup = ((AtlasBindingList<string>)this._groups[group]).Contains(subGroup);
            if (!containsSubGroup)
            {
                ((AtlasBindingList<string>)this._groups[group]).Add(subGroup);
                NotifySubGroupChanged(group, subGroup, null, GroupOperations.Insert);
                IsModified = true;
            }
        }
        /// <summary>
        /// Deletes a subGroup from the Group dictionary and removes all associated datasource reference.
        /// </summary>
        public void DeleteSubGroup(string group, string subGroup)
        {
            ((AtlasBindingList<string>)this._groups[group]).Remove(subGroup);
            // Rows that pointed at the removed subgroup are cleared so no cell names a subgroup
            // that no longer exists.
            foreach (DataRow dr in _dataTable.Rows)
            {
                string value = dr[group] as string;
                if (!(string.IsNullOrEmpty(value)) && value.Equals(subGroup))
                {
                    dr[group] = null;
                }
            }

            // IsModified and the notification happen even when the subgroup was not in the list.
            IsModified = true;
            NotifySubGroupChanged(group, subGroup, null, GroupOperations.Delete);
        }
        /// <summary>
        /// Renames a subGroup name and also changes the references in the datarow
        /// </summary>
        public bool RenameSubGroup(string group, string oldSubGroup, string newSubGroup)
        {
            bool isRenamed = false;
            // Removing and reinserting at the same index keeps the subgroup's position in the
            // list.
            int index = ((AtlasBindingList<string>)this._groups[group]).IndexOf(oldSubGroup);
            if (index >= 0)
            {
                ((AtlasBindingList<string>)this._groups[group]).RemoveAt(index);
                ((AtlasBindingList<string>)this._groups[group]).Insert(index, newSubGroup);
                // Subscribers are notified before the row cells are rewritten, so a handler
                // reading the table still sees the old name.
                NotifySubGroupChanged(group, oldSubGroup, newSubGroup, GroupOperations.Rename);
                foreach (DataRow dr in _dataTable.Rows)
                {
                    string value = dr[group] as string;
                    if (!(string.IsNullOrEmpty(value)) && value.Equals(oldSubGroup))
                    {
                        dr[group] = newSubGroup;
                    }
                }
                isRenamed = true;
                IsModified = true;
            }
            return isRenamed;
        }
        /// <summary>
        /// Moves a specific group up by one pos in the order
        /// </summary>
        public bool MoveGroupUp(string group)
        {
            bool isMoved = false;
            int pos = GetGroupKeyIndex(group);
            // pos is -1 for an unknown group and 0 for the first, both leaving the order as is.
            // Example: A, B, C moving C from 2 gives A, C, B; only dictionary order changes, not
            // table column order.
            if (pos > 0)
            {
                object groupObj = Groups[pos];
                Groups.RemoveAt(pos);
                Groups.Insert(pos - 1, group, groupObj);
                NotifyGroupChanged(group, null, GroupOperations.MoveUp);
                isMoved = true;
                IsModified = true;
            }
            return isMoved;
        }
        /// <summary>
        /// Moves a specific group down by one pos in the order
        /// </summary>
        public bool MoveGroupDown(string group)
        {
            bool isMoved = false;
            int pos = GetGroupKeyIndex(group);
            // Example: A, B, C moving A (pos 0, below Count - 1 = 2) gives B, A, C; the last group
            // stays put.
            if (pos >= 0 && pos < (Groups.Count - 1))
            {
                object groupObj = Groups[pos];
                Groups.Remove(group);
                Groups.Insert(pos + 1, group, groupObj);
                NotifyGroupChanged(group, null, GroupOperations.MoveDown);
                isMoved = true;
                IsModified = true;
            }
            return isMoved;
        }
        /// <summary>
        /// Moves the specified subGroup up by one pos in the order.
        /// </summary>
        public bool MoveSubGroupUp(string group, string subGroup)
        {
            bool isMoved = false;
            AtlasBindingList<string> groupItem = (AtlasBindingList<string>)Groups[group];
            // An unknown group gives null here and returns false; subgroup moves raise
            // SubGroupChanged but do not set IsModified.
            if (groupItem != null)
            {
                int pos = groupItem.IndexOf(subGroup);
                if (pos > 0)
                {
                    groupItem.RemoveAt(pos);
                    groupItem.Insert(pos - 1, subGroup);
                    NotifySubGroupChanged(group, subGroup, null, GroupOperations.MoveUp);
                    isMoved = true;
                }
            }
            return isMoved;
        }
        /// <summary>
        /// Moves the specified subGroup down by one pos in the order.
        /// </summary>
        public bool MoveSubGroupDown(string group, string subGroup)
        {
            bool isMoved = false;
            AtlasBindingList<string> groupItem = (AtlasBindingList<string>)Groups[group];
            if (groupItem != null)
            {
                int pos = groupItem.IndexOf(subGroup);
                // The upper bound keeps the last subgroup in place; an unknown subgroup gives -1
                // and no move.
                if (pos >= 0 && pos < (groupItem.Count - 1))
                {
                    groupItem.RemoveAt(pos);
                    groupItem.Insert(pos + 1, subGroup);
                    NotifySubGroupChanged(group, subGroup, null, GroupOperations.MoveDown);
                    isMoved = true;
                }
            }
            return isMoved;
        }

        /// <summary>
        /// Sorts Groups alphabetically in (un)ascending order
        /// </summary>
        public void SortGroups(bool isAscending)
        {
            // create the list to sort
            List<string> list = new List<string>();
            foreach (DictionaryEntry item in Groups)
            {
                string key = (string)item.Key;
                list.Add(key);
            }
            //sort list
            list.Sort();
            // List.Sort on strings uses the default culture-sensitive comparer; descending order
            // is the ascending list reversed.
            if (!isAscending)
            {
                list.Reverse();
            }
            // reorder groups
            int index = 0;
            // Each sorted key is removed and reinserted at the next index, so after step i the
            // first i + 1 positions are final. Example: C, A, B becomes A, C, B, then A, B, C,
            // then unchanged.
            foreach (string key in list)
            {
                object value = Groups[key];
                Groups.Remove(key);
                Groups.Insert(index, key, value);
                index++;
            }

            // Raises one CollectionChanged group event, which the notification flag does not
            // suppress.
            NotifyGroupChanged();
            IsModified = true;
        }
        /// <summary>
        /// Sorts SubGroups alphabetically in (un)ascending order
        /// </summary>
        public void SortSubGroups(string group, bool isAscending)
        {
            AtlasBindingList<string> subGroups = Groups[group] as AtlasBindingList<string>;
            if(subGroups != null)
            {
                // Comparison uses the current culture and is case-sensitive.
                subGroups.Sort(StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, false));
                if (!isAscending)
                {
                    // Descending order comes from swapping mirror positions. Example: with five
                    // items, 0 swaps with 4 and 1 with 3 while the middle stays; with zero or one
                    // item the loop does not run.
                    for (int i = 0; i < (subGroups.Count / 2); i++)
                    {
                        string first = subGroups[i];
                        string last = subGroups[subGroups.Count - 1 - i];
                        subGroups[i] = last;
                        subGroups[subGroups.Count - 1 - i] = first;
                    }
                }
                // Sorting sends a CollectionChanged subgroup event but does not set IsModified.
                this.NotifySubGroupChanged(group);
            }
        }
        #endregion

        #region Private class methods

        private int GetGroupKeyIndex(string group)
        {
            int index = 0;
            foreach (string key in Groups.Keys)
            {
                if (key.Equals(group))
                {
                    break;
                }
                index++;
            }
            // When no key matches, the loop runs to the end and index equals Count, which maps to
            // -1. Example: keys A, B looking up C reach index 2, giving -1.
            if (index >= Groups.Count)
            {
                return -1;
            }
            return index;
        }
        /// <summary>
        /// Helper method to invoke the GroupChanged-event
        /// </summary>
        private void NotifyGroupChanged()
        {
            if (_groupChanged != null)
            {
                // This overload carries no group name, so a receiver gets no single group to
                // update and has to reread the collection.
                GroupChangedEventArgs args = new GroupChangedEventArgs(GroupTypes.Group, GroupOperations.CollectionChanged);
                _groupChanged(this, args);
            }
        }
        /// <summary>
        /// Helper method to invoke the SubGroupChanged-event
        /// </summary>
        private void NotifySubGroupChanged(string group)
        {
            if (_subGroupChanged != null)
            {
                GroupChangedEventArgs args = new GroupChangedEventArgs(group, GroupTypes.SubGroup, GroupOperations.CollectionChanged);
                _subGroupChanged(this, args);
            }
        }
        /// <summary>
        /// Helper method to invoke the GroupChanged-event
        /// </summary>
        private void NotifyGroupChanged(string groupName, string newGroupName, GroupOperations operation)
        {
            if (!_groupNotificationsDisabled && this._groupChanged != null)
            {
                GroupChangedEventArgs args = new GroupChangedEventArgs(groupName, GroupTypes.Group, operation);
                // NewName is filled only for renames; other operations pass null.
                args.NewName = newGroupName;
                _groupChanged(this, args);
            }
        }
        /// <summary>
        /// Helper method to invoke the SubGroupChanged-event
        /// </summary>
        private void NotifySubGroupChanged(string groupName, string subGroupName, string newSubGroupName, GroupOperations operation)
        {
            if (!_groupNotificationsDisabled && this._subGroupChanged != null)
            {
                GroupChangedEventArgs args = new GroupChangedEventArgs(groupName, GroupTypes.SubGroup, operation);
                // SubGroupName is the affected subgroup and NewName its new name on rename.
                args.SubGroupName = subGroupName;
                args.NewName = newSubGroupName;
                this._subGroupChanged(this, args);
            }
        }
        /// <summary>
        /// Helper method to invoke the DataSourceSettingsInitialized-event
        /// </summary>
        private void NotifyDataSourceSettingsInitialized()
        {
            if (this._dataSourceSettingsInitialized != null)
            {
                this._dataSourceSettingsInitialized(this, new EventArgs());
            }
        }

        /// <summary>
        /// Helper method to invoke the DataSourceChanged-event
        /// </summary>
        private void NotifyDataSourceChanged(string dataSourceName, DataSourceOperations operation)
        {
            if (this._dataSourceChanged != null)
            {
                DataSourceChangedEventArgs args = new DataSourceChangedEventArgs();
                args.DataSource = dataSourceName;
                args.Operation = operation;
                this._dataSourceChanged(this, args); 
            }
        }
        #endregion
        public DataSourceEntry GetDataSourceEntry(string dsName)
        {
            // Exact, case-sensitive match on Name; returns null when no entry matches.
            return _dataSources.Where(ds => ds.Name.Equals(dsName)).FirstOrDefault();
        }

    }

    /// <summary>
    /// Describes one group or subgroup change; GroupName stays null for whole-collection group
    /// changes made through the first constructor.
    /// </summary>
    public class GroupChangedEventArgs : EventArgs
    {
        public GroupChangedEventArgs(GroupTypes groupType, GroupOperations operation)
        {
            this.GroupType = groupType;
            this.Operation = operation;
        }

        public GroupChangedEventArgs(string groupName, GroupTypes groupType, GroupOperations operation)        
        {
            this.GroupName = groupName;
            this.GroupType = groupType;
            this.Operation = operation;
        }

        public string GroupName
        {
            get;
            set;
        }
        public string SubGroupName
        {
            get;
            set;
        }
        public GroupTypes GroupType
        {
            get;
            set;
        }
        public string NewName
        {
            get;
            set;
        }
        public GroupOperations Operation
        {
            get;
            set;
        }
    }

    public class DataSourceChangedEventArgs : EventArgs
    {
        public string DataSource
        {
            get;
            set;
        }
        public DataSourceOperations Operation
        {
            get;
            set;
        }
    }
}
