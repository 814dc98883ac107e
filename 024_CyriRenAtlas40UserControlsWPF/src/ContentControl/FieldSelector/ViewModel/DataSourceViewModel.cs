using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using DataSource = CyriRen.Atlas40.AtlasCommon.Type.DataSource;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel
{
    /// <summary>
    /// Applies the field selector's choices: the checked fields and the data sources they belong to.
    /// </summary>
    public delegate void FieldSelectorApplyDelegate(List<FieldViewModel> selectedFields, List<DataSource> dataSources);

    /// <summary>
    /// Tree node of one data source of the field selector: its selected fields, then a node of all
    /// its fields and a node of its relations.
    /// </summary>
    public class DataSourceViewModel : NodeViewModel
    {
        private readonly DataSource _dataSource;
        private readonly DataSourceViewModel _parent;
        private readonly List<FieldViewModel> _fields = new List<FieldViewModel>();
        private readonly List<FieldViewModel> _selectedFields = new List<FieldViewModel>();
        private readonly AvailableFieldsViewModel _availableFieldNode;
        private readonly RelationsGroupViewModel _relationsGroupNode;

        /// <summary>
        /// Reads the table of the data source, its fields (with the main table of each field that
        /// has relations) and the tables of its relations.
        /// </summary>
        public DataSourceViewModel(string connectionName, DataSource dataSource, DataSourceViewModel parent)
        {
            _dataSource = dataSource;
            _parent = parent;
            JoinMode = dataSource.JoinMode;
            FetchMode = dataSource.FetchMode;

            var relations = new List<RelationViewModel>();
            Aot aot = CommonHelper.GetAot(connectionName, dataSource.Name);
            if (aot != null)
            {
                foreach (AxField axField in aot.Fields.Values)
                {
                    var field = new FieldViewModel(this, axField) { IsCheckable = true };
                    if (axField.Relations != null && axField.Relations.Count > 0)
                    {
                        field.MainTable = CommonHelper.GetMainTable(connectionName, dataSource.Name, field.Name);
                    }
                    _fields.Add(field);
                }
                foreach (AxRelation relation in aot.Relations)
                {
                    relations.Add(new RelationViewModel(this, relation,
                                                        CommonHelper.GetAot(connectionName, relation.GetRelationTableName())));
                }
            }

            _availableFieldNode = new AvailableFieldsViewModel(this);
            _availableFieldNode.SetAvailableFields(_fields);
            _relationsGroupNode = new RelationsGroupViewModel(this, relations);
        }

        public DataSource DataSource
        {
            get { return _dataSource; }
        }

        public string DataSourceKey
        {
            get { return _dataSource.Key; }
        }

        public string Label
        {
            get { return string.IsNullOrEmpty(_dataSource.Label) ? _dataSource.Name : _dataSource.Label; }
        }

        /// <summary>
        /// A data source joined under another one (main table, relation or join).
        /// </summary>
        public bool IsChildDataSource
        {
            get { return _parent != null; }
        }

        public DataSourceJoinMode JoinMode { get; set; }

        public DataSourceFetchMode FetchMode { get; set; }

        /// <summary>
        /// All fields of the data source's table.
        /// </summary>
        public List<FieldViewModel> Fields
        {
            get { return _fields; }
        }

        public List<FieldViewModel> SelectedFields
        {
            get { return _selectedFields; }
        }

        public AvailableFieldsViewModel AvailableFieldNode
        {
            get { return _availableFieldNode; }
        }

        public RelationsGroupViewModel RelationsGroupNode
        {
            get { return _relationsGroupNode; }
        }

        public override bool IsMatch(string filter)
        {
            return (Label ?? "").ToLower().Contains(filter) || _dataSource.Name.ToLower().Contains(filter);
        }

        /// <summary>
        /// Checks and selects the fields of this data source that the report columns show.
        /// </summary>
        public void SetSelectedColumns(List<Column> selectedColumns)
        {
            _selectedFields.Clear();
            foreach (Column column in selectedColumns)
            {
                foreach (FieldOutputField outputField in column.Fields)
                {
                    FieldViewModel field = SelectField(outputField);
                    if (field != null)
                    {
                        field.ReportColumn = column;
                    }
                }
            }
        }

        /// <summary>
        /// Checks and selects the fields of this data source that are given.
        /// </summary>
        public void SetSelectedFields(List<Field> selectedFields)
        {
            _selectedFields.Clear();
            foreach (Field selectedField in selectedFields)
            {
                SelectField(selectedField);
            }
        }

        private FieldViewModel SelectField(Field selectedField)
        {
            if (!DataSourceKey.Equals(selectedField.DataSourceKey))
            {
                return null;
            }
            FieldViewModel field = _fields.FirstOrDefault(f => f.Name.Equals(selectedField.Name));
            if (field != null)
            {
                field.Field = selectedField;
                field.IsChecked = true;
                if (!_selectedFields.Contains(field))
                {
                    _selectedFields.Add(field);
                }
            }
            return field;
        }
    }

    /// <summary>
    /// The join the user is adding: a field of the selected data source joined to a field of
    /// another table.
    /// </summary>
    public class TableJoinViewModel : ViewModelBase
    {
        private readonly string _connectionName;
        private DataSourceViewModel _parentDataSource;
        private string _parentFieldName;
        private string _dataSourceName;
        private string _relatedFieldName;

        public TableJoinViewModel(string connectionName)
        {
            _connectionName = connectionName;
        }

        public string ConnectionName
        {
            get { return _connectionName; }
        }

        public DataSourceViewModel ParentDataSource
        {
            get { return _parentDataSource; }
            set { _parentDataSource = value; RaisePropertyChanged("ParentDataSource"); }
        }

        public string ParentFieldName
        {
            get { return _parentFieldName; }
            set { _parentFieldName = value; RaisePropertyChanged("ParentFieldName"); }
        }

        public string DataSourceName
        {
            get { return _dataSourceName; }
            set { _dataSourceName = value; RaisePropertyChanged("DataSourceName"); }
        }

        public string RelatedFieldName
        {
            get { return _relatedFieldName; }
            set { _relatedFieldName = value; RaisePropertyChanged("RelatedFieldName"); }
        }
    }
}
