/*
 * Keeps a list of selectable entries and caps how many of them may be selected at once. Entries
 * added through AddEntry get the list's EntrySelected method as their callback. When an entry
 * invokes it, the list counts the selected entries. If that count exceeds MaxSelectable, one
 * selection is undone, chosen according to MaxSelectionBehaviour. The remaining classes are entry
 * types and a plain name/label pair.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class SelectableList
    {
        /// <summary>
        /// DeselectLast clears the earliest other selected entry in Items order, while
        /// DeselectCurrent clears the entry that has just been selected.
        /// </summary>
        public enum MaxSelectionBehaviours
        {
            DeselectCurrent,
            DeselectLast
        }
        public SelectableList.MaxSelectionBehaviours MaxSelectionBehaviour { get; set; }
        /// <summary>
        /// Entries added to Items directly, rather than through AddEntry, get no callback and are
        /// not limited.
        /// </summary>
        private BindingList<SelectableEntryBase> _items = new BindingList<SelectableEntryBase>();
        public BindingList<SelectableEntryBase> Items
        {
            get { return _items; }
            set { _items = value; }
        }
        /// <summary>
        /// Defaults to a single selection.
        /// </summary>
        private int _maxSelectable = 1;
        public int MaxSelectable
        {
            get { return _maxSelectable; }
            set { _maxSelectable = value; }
        }

        /// <summary>
        /// Set while EntrySelected runs, so a callback raised while it changes IsSelected returns
        /// at once.
        /// </summary>
        private bool _isInEntrySelected;
        /// <summary>
        /// Result follows Items order, which is what DeselectLast depends on.
        /// </summary>
        public List<SelectableEntryBase> GetSelectedEntries()
        {
            List<SelectableEntryBase> selList = new List<SelectableEntryBase>();
            foreach (SelectableEntryBase entry in Items)
            {
                if (entry.IsSelected)
                    selList.Add(entry);
            }
            return selList;
        }
        public delegate void EntrySelectedDelegate(SelectableEntryBase entry);
        /// <summary>
        /// Example: MaxSelectable 2, with A and B selected and then C selected, gives a count of 3,
        /// which is more than 2. DeselectLast clears A, the first entry that is not C, and
        /// DeselectCurrent clears C. A count equal to the maximum changes nothing.
        /// </summary>
        private void EntrySelected(SelectableEntryBase selEntry)
        {
            if (!_isInEntrySelected)
            {
                _isInEntrySelected = true;
                if (selEntry != null)
                {
                    List<SelectableEntryBase> selList = GetSelectedEntries();
                    if (selList.Count > MaxSelectable)
                    {
                        if (MaxSelectionBehaviour == MaxSelectionBehaviours.DeselectLast)
                        {
                            foreach (SelectableEntryBase entry in selList)
                            {
                                if (entry != selEntry)
                                {
                                    entry.IsSelected = false;
                                    // Clears one entry only, so a list already over the limit by
                                    // more than one stays over it.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            selEntry.IsSelected = false;
                        }
                    }
                }
                _isInEntrySelected = false;
            }
        }

        public void AddEntry(SelectableEntryBase entry)
        {
            if (entry != null)
            {
                // Replaces any callback the entry already had. Null entries are ignored.
                entry.EntrySelected = EntrySelected;
                Items.Add(entry);
            }
        }
    }

    public class SelectableDocPropertyEntry : SelectableEntryBase
    {
        private string _property;
        public string Property
        {
            get { return _property; }
            set 
            { 
                _property = value;
                NotifyPropertyChanged("Property");
            }
        }
        private string _value;
        public string Value
        {
            get { return _value; }
            set 
            { 
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }
    }

    public class SelectableAOTMethodName : SelectableEntryBase
    {
        public SelectableAOTMethodName(string methodName)
        {
            MethodName = methodName;
        }
        public string MethodName { get; set; }
    }

    public class SelectableUploadColumnNode : SelectableEntryBase
    {
        /// <summary>
        /// Requires node and node.Column to be non-null.
        /// </summary>
        public SelectableUploadColumnNode(UploadColumnNode node)
        {
            ColumnName = node.Name;
            Label = node.Label;
            DataSource = node.DataSource;
            FieldKey = node.Column.FieldKey;
        }
        public string ColumnName { get; set; }
        public DataSource DataSource { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Built on each read, as "Name (ParentFieldName)". Reading it throws if DataSource is
        /// null.
        /// </summary>
        public string Relation { get { return String.Format("{0} ({1})", DataSource.Name, DataSource.ParentFieldName); } }
        public string FieldKey { get; set; }

    }

    public class NameLabelClass
    {
        public NameLabelClass(string name, string label)
        {
            Name = name;
            Label = label;
        }

        public string Name { get; set; }
        public string Label { get; set; }
    }
    
}
