using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// The model of the upload column properties dialog: the template's columns, the one being
    /// edited and a draft of its settings that Apply writes back to the column.
    /// </summary>
    public class UploadColumnDesignerPropertiesModel : INotifyPropertyChanged
    {
        private readonly UploadColumnDesignerProperties _view;
        private readonly AtlasUserControlBase _host;
        private readonly List<UploadDataSourceRelation> _dataSourceRelations;
        private readonly ObservableCollection<UploadColumnNode> _selectedColumns;
        private readonly ObservableCollection<string> _dateColumns;
        private UploadColumnNode _activeColumn;
        private ColumnProperties _draftColumnProperties;
        private int _numColumns;

        public UploadColumnDesignerPropertiesModel(UploadColumnDesignerProperties view, AtlasUserControlBase host, string connectionName,
                                                   List<UploadColumnNode> selectedColumns, int numColumns,
                                                   List<UploadDataSourceRelation> dataSourceRelations)
        {
            _view = view;
            _host = host;
            ConnectionName = connectionName;
            _numColumns = numColumns;
            _dataSourceRelations = dataSourceRelations ?? new List<UploadDataSourceRelation>();
            _selectedColumns = new ObservableCollection<UploadColumnNode>(selectedColumns);
            // Date fields of the template, by field key: the date a multi-column field counts from.
            _dateColumns = new ObservableCollection<string>(
                selectedColumns.Where(c => c.Type == AxConstants.AxType.AX_DATE || c.Type == AxConstants.AxType.AX_DATETIME)
                               .Select(c => c.Column.GetFieldKeyFromColumn()));
            ActiveColumn = selectedColumns.FirstOrDefault(c => c.IsSelected) ?? selectedColumns.FirstOrDefault();
        }

        public UploadColumnDesignerProperties.UploadColumnPropertiesAppliedDelegate UpdateColumnPropertiesApplied { get; set; }

        public string ConnectionName { get; private set; }

        public ObservableCollection<UploadColumnNode> SelectedColumns
        {
            get { return _selectedColumns; }
        }

        public ObservableCollection<string> DateColumns
        {
            get { return _dateColumns; }
        }

        /// <summary>
        /// The column being edited; choosing one starts a new draft from its settings.
        /// </summary>
        public UploadColumnNode ActiveColumn
        {
            get { return _activeColumn; }
            set
            {
                _activeColumn = value;
                if (value != null)
                {
                    var draft = new ColumnProperties(ConnectionName);
                    draft.LoadProperties(value.ColumnProperties);
                    DraftColumnProperties = draft;
                }
                NotifyPropertyChanged("ActiveColumn");
            }
        }

        public ColumnProperties DraftColumnProperties
        {
            get { return _draftColumnProperties; }
            private set
            {
                _draftColumnProperties = value;
                NotifyPropertyChanged("DraftColumnProperties");
            }
        }

        /// <summary>
        /// How many columns a multi-column field takes.
        /// </summary>
        public int NumColumns
        {
            get { return _numColumns; }
            set
            {
                _numColumns = value;
                NotifyPropertyChanged("NumColumns");
            }
        }

        /// <summary>
        /// Writes the draft to the column and tells the designer.
        /// </summary>
        public void ApplySettings(UploadColumnNode column)
        {
            if (column == null)
            {
                return;
            }
            column.ColumnProperties.LoadProperties(DraftColumnProperties);
            if (UpdateColumnPropertiesApplied != null)
            {
                UpdateColumnPropertiesApplied(NumColumns, column);
            }
        }

        /// <summary>
        /// The template's columns of the data source the column's data source hangs from.
        /// </summary>
        public List<UploadColumnNode> GetParentFieldsForColumn(string connectionName, Column column)
        {
            string key = column.GetFieldFromColumn().DataSourceKey;
            UploadDataSourceRelation relation = _dataSourceRelations.FirstOrDefault(r => r.DataSource != null && r.DataSource.Key == key);
            if (relation == null || relation.ParentDataSource == null)
            {
                return new List<UploadColumnNode>();
            }
            return _selectedColumns.Where(c => c.Column.GetFieldFromColumn().DataSourceKey == relation.ParentDataSource.Key).ToList();
        }

        /// <summary>
        /// The template's columns of the data sources that hang from the column's data source.
        /// </summary>
        public List<UploadColumnNode> GetChildFieldsForColumn(Column column)
        {
            string key = column.GetFieldFromColumn().DataSourceKey;
            var childKeys = _dataSourceRelations.Where(r => r.ParentDataSource != null && r.ParentDataSource.Key == key && r.DataSource != null)
                                                .Select(r => r.DataSource.Key).ToList();
            return _selectedColumns.Where(c => childKeys.Contains(c.Column.GetFieldFromColumn().DataSourceKey)).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
