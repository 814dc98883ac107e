/*
 * Defines the shared state and contract of the upload designer models, together with the node
 * types of the designer's tree. UploadDesignModelBase keeps three things: the root node whose
 * Items are the sections bound to the tree, the list of selected field nodes, and the connection,
 * data source and query being designed. Subclasses supply the operations: reading the query,
 * building the sections, adding, removing and ordering fields, and writing back. Changes reach the
 * view in four ways: PropertyChanged on the model, NotifyChanged on each node, OnSystemNameChange
 * for column labels and QueryTypeChanged for the upload type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// The sections and fields of an upload template's tree.
    /// </summary>
    public enum UploadNodeTypes
    {
        Title,
        Details,
        ColumnDetails,
        /// <summary>
        /// Returned by UploadColumnNode; the other members are returned by the section nodes below.
        /// </summary>
        Column,
        JournalHeader,
        JournalLines
    }

    public interface IUploadNodeType
    {
        /// <summary>
        /// Tells which section or field a node is.
        /// </summary>
        UploadNodeTypes NodeType { get; }
    }

    /// <summary>
    /// Tells the column nodes whether to show system names instead of labels.
    /// </summary>
    public delegate void UploadSystemNameChange(bool isShowSystemName);

    /// <summary>
    /// The model behind the upload designer's tree: the template's sections and its selected
    /// fields, read from and written back to the upload query.
    /// </summary>
    public abstract class UploadDesignModelBase : INotifyPropertyChanged
    {
        protected ClientServiceResilientProxy _client;
        /// <summary>
        /// Readonly, so the root itself is never replaced, and DataItems always reads its Items.
        /// </summary>
        protected readonly UploadRootNode _rootNode = new UploadRootNode();
        protected QueryType _uploadType;
        protected UploadColumnNode _companyNode;
        protected int _numColumns;
        protected string _connectionName;
        protected DataSource _dataSource;
        protected Query _query;

        /// <summary>
        /// Exposed as the same list through SelectedFields, so callers' changes affect the model.
        /// </summary>
        private readonly List<UploadColumnNode> _selectedFields = new List<UploadColumnNode>();
        private bool _isShowSystemName;

        /// <summary>
        /// Receives the new value each time IsShowSystemName is set.
        /// UploadColumnNode.OnSystemNameChange matches this delegate.
        /// </summary>
        public event UploadSystemNameChange OnSystemNameChange;

        /// <summary>
        /// Raised when the template's upload type changes.
        /// </summary>
        public event Action<QueryType> QueryTypeChanged;

        /// <summary>
        /// Raised through NotifyPropertyChanged.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subclasses decide how these are stored; the base UpdateQuery reads UploadType.
        /// </summary>
        public abstract QueryType UploadType { get; set; }

        public abstract int NumColumns { get; set; }

        /// <summary>
        /// The sections shown in the tree.
        /// </summary>
        public ObservableCollection<NodeDataModel> DataItems
        {
            // The root node's children, i.e. the sections bound to the tree.
            get { return _rootNode.Items; }
        }

        public List<UploadColumnNode> SelectedFields
        {
            get { return _selectedFields; }
        }

        public string ConnectionName
        {
            get { return _connectionName; }
        }

        public DataSource DataSource
        {
            get { return _dataSource; }
        }

        public string Instructions { get; set; }

        public bool IsBypassValidation { get; set; }

        public string SuccessMethodCall { get; set; }

        public string FailureMethodCall { get; set; }

        public bool IsShowSystemName
        {
            get { return _isShowSystemName; }
            // The setter notifies even when the value is unchanged: first the column nodes through
            // OnSystemNameChange, then bindings through PropertyChanged.
            set
            {
                _isShowSystemName = value;
                if (OnSystemNameChange != null)
                {
                    OnSystemNameChange(value);
                }
                NotifyPropertyChanged("IsShowSystemName");
            }
        }

        /// <summary>
        /// The abstract members below are the designer operations that each concrete model
        /// supplies.
        /// </summary>
        public abstract void QueryUpdated(Query query, QueryType uploadType);

        public abstract void UpdateSelectedFields(List<Column> selectedColumns, UploadNodeDataModel selectedRootNode);

        public abstract UploadColumnNode AddSelectedField(Column column, DataSource dataSource);

        public abstract void RemoveSelectedField(UploadColumnNode node);

        /// <summary>
        /// Writes the upload type chosen in the designer to the query.
        /// </summary>
        public virtual void UpdateQuery(Query query)
        {
            // The base writes only the upload type; any other settings are left to overrides.
            query.QueryType = UploadType;
        }

        public abstract void BuildHierarchy();

        public abstract void MoveFieldUp(UploadColumnNode field);

        public abstract void MoveFieldDown(UploadColumnNode field);

        public abstract List<UploadColumnNode> GetChildrenForNode(UploadNodeDataModel node);

        public abstract DataSource GetDataSourceForNode(UploadNodeDataModel node);

        public abstract List<UploadDataSourceRelation> GetDataSourcesRelations();

        public abstract List<UploadColumnNode> GetOrderedSelectedFields();

        public abstract void SetTemplateTitle(string title);

        public abstract string GetTemplateTitle();

        /// <summary>
        /// The columns of the data source's table, one per field, for a query that has none yet.
        /// </summary>
        protected List<Column> GetColumnsFromAOT(AtlasCommon.AxType.Aot aot, DataSource dataSource)
        {
            // Every field becomes a column, including fields with no Name attribute, which get a
            // null name. A missing Label or Type stays null, and each Column is built with 0 as
            // its second argument.
            var columns = new List<Column>();
            foreach (AtlasCommon.AxType.AxField axField in aot.Fields.Values)
            {
                string name, label, type;
                axField.Attributes.TryGetValue("Name", out name);
                axField.Attributes.TryGetValue("Label", out label);
                axField.Attributes.TryGetValue("Type", out type);
                columns.Add(new Column(new FieldOutputField(null, name, label, dataSource, type), 0));
            }
            return columns;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void NotifyQueryTypeChanged(QueryType queryType)
        {
            if (QueryTypeChanged != null)
            {
                QueryTypeChanged(queryType);
            }
        }

        /// <summary>
        /// Redraws the tree, whose icons follow the upload type.
        /// </summary>
        protected void RefreshView()
        {
            // Refreshing the default view of DataItems re-reads its items, so item templates pick
            // up changed icons without the collection being replaced.
            CollectionViewSource.GetDefaultView(DataItems).Refresh();
        }
    }

    /// <summary>
    /// The invisible root whose children are the template's sections.
    /// </summary>
    public class UploadRootNode : UploadNodeDataModel
    {
        public override UploadNodeTypes NodeType
        {
            // Reports Details, the same as UploadDetailsNode, so NodeType alone does not tell the
            // root from a details section.
            get { return UploadNodeTypes.Details; }
        }
    }

    /// <summary>
    /// The template's title section.
    /// </summary>
    public class UploadTitleNode : UploadNodeDataModel
    {
        private string _title;
        private QueryType _queryType;

        public string Title
        {
            get { return _title; }
            // Each setter raises a change notification for its own property, so bindings on the
            // node update.
            set { _title = value; NotifyChanged("Title"); }
        }

        public QueryType QueryType
        {
            get { return _queryType; }
            set { _queryType = value; NotifyChanged("QueryType"); }
        }

        /// <summary>
        /// Set only through SetDataSource, which also raises the notification.
        /// </summary>
        public DataSource DataSource { get; private set; }

        public void SetDataSource(DataSource dataSource)
        {
            DataSource = dataSource;
            NotifyChanged("DataSource");
        }

        public override UploadNodeTypes NodeType
        {
            get { return UploadNodeTypes.Title; }
        }
    }

    /// <summary>
    /// The section of the fields of one data source.
    /// </summary>
    public class UploadDetailsNode : UploadNodeDataModel
    {
        private QueryType _queryType;

        public QueryType QueryType
        {
            get { return _queryType; }
            set { _queryType = value; NotifyChanged("QueryType"); }
        }

        public DataSource DataSource { get; private set; }

        public string Label
        {
            // Falls back to the data source's name when its label is empty, and is null when no
            // data source is set. For example, a source named CustTable with an empty label shows
            // CustTable.
            get { return DataSource == null ? null : (string.IsNullOrEmpty(DataSource.Label) ? DataSource.Name : DataSource.Label); }
        }

        public void SetDataSource(DataSource dataSource)
        {
            DataSource = dataSource;
            NotifyChanged("DataSource");
            // Label is computed from DataSource, so it is notified as well.
            NotifyChanged("Label");
        }

        public override UploadNodeTypes NodeType
        {
            get { return UploadNodeTypes.Details; }
        }
    }

    /// <summary>
    /// The section of a journal's header fields.
    /// </summary>
    public class JournalHeaderUploadNode : UploadDetailsNode
    {
        /// <summary>
        /// Inherits DataSource, QueryType and Label from UploadDetailsNode; only the node type
        /// differs.
        /// </summary>
        public override UploadNodeTypes NodeType
        {
            get { return UploadNodeTypes.JournalHeader; }
        }
    }

    /// <summary>
    /// The section of a journal's line fields.
    /// </summary>
    public class JournalLinesUploadNode : UploadDetailsNode
    {
        /// <summary>
        /// Like the header node, only the node type differs from UploadDetailsNode.
        /// </summary>
        public override UploadNodeTypes NodeType
        {
            get { return UploadNodeTypes.JournalLines; }
        }
    }

    /// <summary>
    /// One field of the template with its upload settings.
    /// </summary>
    public class UploadColumnNode : UploadNodeDataModel
    {
        /// <summary>
        /// Readonly, so the list object is never swapped; callers change its contents through
        /// MultiColumnValues.
        /// </summary>
        private readonly List<string> _multiColumnValues = new List<string>();
        private bool _isShowSystemName;

        public UploadColumnNode(Column column, DataSource dataSource, string connectionName)
        {
            Column = column;
            DataSource = dataSource;
            // ColumnProperties is built once, from the column and connection name, when the node
            // is created.
            ColumnProperties = new ColumnProperties(column, connectionName);
        }

        public Column Column { get; private set; }

        public DataSource DataSource { get; private set; }

        public ColumnProperties ColumnProperties { get; private set; }

        /// <summary>
        /// The default values of the second and later columns of a multi-column field.
        /// </summary>
        public List<string> MultiColumnValues
        {
            get { return _multiColumnValues; }
        }

        public string Name
        {
            // Name, Label and Type are read from the column's field on every access, not cached.
            get { return Column.GetFieldFromColumn().Name; }
        }

        public string Label
        {
            // With system names shown, the field name is returned instead of its label. For
            // example, label "Customer account" with name AccountNum gives AccountNum.
            get { return IsShowSystemName ? Name : Column.GetFieldFromColumn().Label; }
        }

        public string Type
        {
            get { return Column.GetFieldFromColumn().Type; }
        }

        public bool IsShowSystemName
        {
            get { return _isShowSystemName; }
            // Only Label depends on this flag, so only Label is notified.
            set { _isShowSystemName = value; NotifyChanged("Label"); }
        }

        public void OnSystemNameChange(bool isShowSystemName)
        {
            // Matches UploadSystemNameChange, so it can be added to the model's OnSystemNameChange
            // event.
            IsShowSystemName = isShowSystemName;
        }

        public bool IsEqual(Column column)
        {
            // Compares by the column's own AreColumnsEqual, not by reference.
            return Column.AreColumnsEqual(column);
        }

        public override UploadNodeTypes NodeType
        {
            get { return UploadNodeTypes.Column; }
        }
    }
}
