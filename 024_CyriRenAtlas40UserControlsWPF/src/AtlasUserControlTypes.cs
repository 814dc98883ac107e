using System.ComponentModel;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// The data source pane asks its host to load a copy of a data source of a connection.
    /// </summary>
    public delegate void AtlasUserContentControlDataSourceLoadDataSource(string connectionName, DataSource dataSource);

    /// <summary>
    /// The data source pane asks its host to load a saved query.
    /// </summary>
    public delegate void AtlasUserContentControlSavedQueryLoadSavedQuery(Query query);

    /// <summary>
    /// The output option pane has loaded.
    /// </summary>
    public delegate void AtlasUserContentControlOutputOptionOutputOptionLoad();

    /// <summary>
    /// A pane told when the selection in the host document changes.
    /// </summary>
    public interface ISelectionChangedListener
    {
        void SelectionChanged(bool isAtlasQuery);
    }

    /// <summary>
    /// A tree node of the data source pane that can be ticked when IsCheckable.
    /// </summary>
    public interface IAtlasCheckableTreeViewItem
    {
        bool IsCheckable { get; set; }
    }

    /// <summary>
    /// A task pane that designs uploads and switches between upload kinds.
    /// </summary>
    public interface IUploadUserControl
    {
        void ChangeUploadMode(QueryType uploadQueryType);
    }

    /// <summary>
    /// The filter row selected in the range pane, for bindings.
    /// </summary>
    public class FilterItemNotify : INotifyPropertyChanged
    {
        private FilterItem _value;

        public FilterItem Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
