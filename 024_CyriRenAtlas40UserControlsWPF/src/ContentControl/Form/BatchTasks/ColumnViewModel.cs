/*
 * A tree node for one template column that can be checked as the split column. It exposes the
 * column's label, name, type and field key from its output field. Key lookups match it through
 * IsMatchNode. Each change to the check state is reported to the shared CheckSelectionManager
 * through CheckedChanged.
 */
using System;
using BatchTaskDesigner;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.BatchTasks
{
    public class ColumnViewModel : TreeNodeViewModel, ICheckable
    {
        private readonly Column _column;
        private bool _isChecked;

        public CheckSelectionManager CheckManager { get; private set; }

        #region constructors
        public ColumnViewModel(Column column, CheckSelectionManager checkManager)
        {
            _column = column;
            CheckManager = checkManager;
            // The subscription lives as long as the node, so the manager is told about every
            // notified check change.
            CheckedChanged += CheckManager.OnSelectionChanged;
        }
        #endregion

        #region AOT Properties Properties
        public string Label
        {
            get
            {
                // Falls back to the output field name when the column has no label of its own.
                return string.IsNullOrEmpty(_column.Label) ? ColumnHelper.GetOutputField(_column).Name : _column.Label;
            }
        }

        public string Name
        {
            get { return ColumnHelper.GetOutputField(_column).Name; }
        }

        public string Type
        {
            get { return ColumnHelper.GetOutputField(_column).Type; }
        }
        #endregion

        public string FieldKey
        {
            get { return ColumnHelper.GetOutputField(_column).Key; }
        }

        public override bool IsMatchNode(string key) 
        { 
            // Matches on the output field key, which is the same key ApplyChanges stores as the
            // split column.
            return FieldKey.Equals(key); 
        }

        public event EventHandler<EventArgs<ICheckable>> CheckedChanged;
        public void NotifyCheckedChanged()
        {
            if (CheckedChanged != null)
            {
                // The manager is told first, and the IsChecked binding is refreshed afterwards.
                CheckedChanged(this, new EventArgs<ICheckable>(this));
            }
            NotifyPropertyChanged("IsChecked");
        }

        public void SetChecked(bool isChecked, bool isNotify)
        {
            // Setting the same value is a no-op and raises nothing. Passing isNotify false changes
            // the state without raising CheckedChanged or the IsChecked property notification.
            if (_isChecked != isChecked)
            {
                _isChecked = isChecked;
                if (isNotify)
                {
                    NotifyCheckedChanged();
                }
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            // Setting through the property always notifies.
            set { SetChecked(value, true); }
        }
    }
}
