using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using BatchTaskDesigner;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.BatchTasks
{
    /// <summary>
    /// A node of the upload task's column tree.
    /// </summary>
    public class TreeNodeViewModel : INotifyPropertyChanged
    {
        private readonly ObservableCollection<TreeNodeViewModel> _children = new ObservableCollection<TreeNodeViewModel>();

        public TreeNodeViewModel Parent { get; private set; }

        public ObservableCollection<TreeNodeViewModel> Children
        {
            get { return _children; }
        }

        public void AddChild(TreeNodeViewModel child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        /// <summary>
        /// Whether the node stands for the given key.
        /// </summary>
        public virtual bool IsMatchNode(string key)
        {
            return false;
        }

        /// <summary>
        /// The nodes under this one, at any depth, that stand for the key.
        /// </summary>
        public List<TreeNodeViewModel> Find(string key)
        {
            var result = new List<TreeNodeViewModel>();
            foreach (TreeNodeViewModel child in _children)
            {
                if (child.IsMatchNode(key))
                {
                    result.Add(child);
                }
                result.AddRange(child.Find(key));
            }
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// The node of a data source; its children are the data source's columns.
    /// </summary>
    public class DataSourceNode : TreeNodeViewModel
    {
        public DataSourceNode(DataSource dataSource)
        {
            DataSource = dataSource;
        }

        public DataSource DataSource { get; private set; }

        public string Label
        {
            get { return string.IsNullOrEmpty(DataSource.Label) ? DataSource.Name : DataSource.Label; }
        }
    }

    /// <summary>
    /// Keeps one column ticked at most: the column the upload is split by.
    /// </summary>
    public class CheckSelectionManager
    {
        private readonly BatchTaskUploadPropertiesViewModel _owner;

        public CheckSelectionManager(BatchTaskUploadPropertiesViewModel owner)
        {
            _owner = owner;
        }

        public void OnSelectionChanged(object sender, EventArgs<ICheckable> e)
        {
            var column = e.Value as ColumnViewModel;
            if (column == null)
            {
                return;
            }
            if (column.IsChecked)
            {
                ColumnViewModel previous = _owner.SplitByColumn;
                _owner.SplitByColumn = column;
                if (previous != null && previous != column)
                {
                    previous.IsChecked = false;
                }
            }
            else if (_owner.SplitByColumn == column)
            {
                _owner.SplitByColumn = null;
            }
        }
    }
}
