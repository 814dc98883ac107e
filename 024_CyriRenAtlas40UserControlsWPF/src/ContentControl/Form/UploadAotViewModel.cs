/*
 * View model for an upload target table and its fields, filled from an AOT object either at
 * construction or lazily. Built from a table name alone, it stays empty until RefreshFromAot looks
 * the AOT up by connection and name; built from an AOT object, it loads at once and counts as
 * refreshed. BuildDataSource and FindField then work on the loaded name, type and fields.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class UploadAotViewModel : ViewModelBase
    {
        private readonly ObservableCollection<UploadFieldViewModel> _fields = new ObservableCollection<UploadFieldViewModel>();

        /// <summary>
        /// True once a load has been attempted; RefreshFromAot never looks the AOT up again after
        /// that.
        /// </summary>
        private bool _isRefreshedFromAot;

        public UploadAotViewModel(string tableName, string connectionName)
        {
            Name = tableName;
            ConnectionName = connectionName;
        }

        public UploadAotViewModel(Aot aot, string connectionName)
        {
            ConnectionName = connectionName;
            LoadFromAot(aot);

            //Since we intialized from AOT we consider it refreshed
            _isRefreshedFromAot = true;
        }

        private void LoadFromAot(Aot aot)
        {
            // A null AOT leaves name, label, type and fields unchanged.
            if (aot == null)
            {
                return;
            }

            Name = aot.GetAotName();
            Label = aot.GetAotLabel();
            Type = aot.DsType;

            // Cleared first so a reload replaces the field list rather than appending to it.
            Fields.Clear();
            Fields.AddRange(aot.Fields.Values.Select(f => new UploadFieldViewModel(f)));
        }

        public void RefreshFromAot()
        {
            if (!_isRefreshedFromAot)
            {
                var aot = CommonHelper.GetAot(ConnectionName, Name);
                LoadFromAot(aot);
                // Set even when the lookup returned null, so a failed lookup is not retried.
                _isRefreshedFromAot = true;
            }
        }

        public string Name { get; private set; }

        public string Label { get; private set; }

        public string ConnectionName { get; private set; }

        public DataSourceType Type { get; private set; }

        public ObservableCollection<UploadFieldViewModel> Fields
        {
            get
            {
                return _fields;
            }
        }

        public DataSource BuildDataSource()
        {
            return new DataSource(Type, Name);
        }

        public UploadFieldViewModel FindField(string fieldName)
        {
            // Case-sensitive match on the field name; returns null when no field matches.
            return Fields.Where(f => f.Name.Equals(fieldName)).FirstOrDefault();
        }
    }
}
