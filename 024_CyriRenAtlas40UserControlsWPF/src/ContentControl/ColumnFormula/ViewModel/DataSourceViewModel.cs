/*
 * Tree node view model wrapping one DataSource in the column formula editor. LoadAot fetches the
 * table metadata for the data source name on a connection and rebuilds AvailableFields, reusing
 * existing FieldViewModel instances by name. It also marks the node valid and copies the metadata
 * label onto the DataSource. LoadDefaultFieldsFromAot fills VisibleFields with the metadata's
 * auto-report fields, taken from AvailableFields, so it relies on LoadAot having loaded metadata.
 * Label and DisplayName read from the wrapped DataSource, and Label also writes back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using DataSource = CyriRen.Atlas40.AtlasCommon.Type.DataSource;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.ViewModel
{
    public class DataSourceViewModel : NodeViewModel
    {
        private bool _isValidDataSource;
        private readonly DataSource _dataSource;
        private Aot _aot;

        public bool IsValidDataSource
        {
            get { return _isValidDataSource; }
            set
            {
                _isValidDataSource = value;
                RaisePropertyChanged("IsValidDataSource");
            }
        }

        public List<FieldViewModel> AvailableFields { get{ return _availableFields; } }
        public List<FieldViewModel> VisibleFields { get { return _visibleFields; } }
        private readonly List<FieldViewModel> _availableFields = new List<FieldViewModel>();
        private readonly List<FieldViewModel> _visibleFields = new List<FieldViewModel>();

        public DataSourceViewModel(DataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public void LoadAot(string connection)
        {
            _aot = CommonHelper.GetAot(connection, _dataSource.Name);
            // With no metadata, only the valid flag changes. AvailableFields and Label keep
            // whatever an earlier load left.
            if (_aot == null)
            {
                IsValidDataSource = false;
                return;
            }

            List<AxField> aotFields = _aot.Fields.Select(s => s.Value).ToList();            
            List<FieldViewModel> availableFields = new List<FieldViewModel>();
            foreach (AxField axField in aotFields)
            {
                FieldOutputField field = CommonHelper.ToOutputField(axField, _dataSource);
                // Reusing a field found by name keeps the same instance, with its IsUsed flag and
                // the sort order held in its field, across reloads.
                FieldViewModel availableField = FindFieldByName(CommonHelper.GetName(axField)) ?? FieldViewModel.Create(field);
                availableFields.Add(availableField);
                availableField.IsValidField = true;
            }

            AvailableFields.Clear();
            AvailableFields.AddRange(availableFields);
            // This is always true here, since a null _aot returned earlier.
            IsValidDataSource = (_aot != null);
            Label = CommonHelper.GetAotLabel(_aot);
        }

        /// <summary>
        /// Metadata is loaded only when none is cached yet. Each auto-report field is looked up by
        /// name in AvailableFields, so VisibleFields holds the same instances, and a name with no
        /// match adds null.
        /// </summary>
        public void LoadDefaultFieldsFromAot(string connection)
        {
            if (_aot == null)
            {
                LoadAot(connection);
            }
            VisibleFields.Clear();

            List<AxField> reportAxFields = CommonHelper.GetAutoReportFields(_aot);
            foreach (AxField axField in reportAxFields)
            {
                FieldViewModel field = FindFieldByName(CommonHelper.GetName(axField));
                VisibleFields.Add(field);
            }
        }

        public string Label 
        {
            get { return _dataSource.Label; }
            set
            {
                _dataSource.Label = value;
                RaisePropertyChanged("Label");
            }
        }

        /// <summary>
        /// Prefixes the parent name with a tilde when there is one. For example, parent "A" and
        /// name "B" give "A~B".
        /// </summary>
        public string DisplayName 
        {
            get
            {
                if (!string.IsNullOrEmpty(_dataSource.ParentDataSourceName))
                {
                    return string.Format("{0}~{1}", _dataSource.ParentDataSourceName, _dataSource.Name);
                }
                return _dataSource.Name;
            }
        }
        public DataSource DataSource
        {
            get { return _dataSource; }
        }

        /// <summary>
        /// string.Equals here is ordinal and case-sensitive.
        /// </summary>
        public bool MatchName(string tableName)
        {
            return _dataSource.Name.Equals(tableName);
        }

        /// <summary>
        /// Matches by Key through FieldViewModel.AreEqual.
        /// </summary>
        public FieldViewModel FindField(FieldOutputField field)
        {
            return AvailableFields.Where(f => f.AreEqual(field)).FirstOrDefault();
        }

        public FieldViewModel FindFieldByName(string fieldName)
        {
            return AvailableFields.Where(f => f.Name.Equals(fieldName)).FirstOrDefault();
        }
    }
}
