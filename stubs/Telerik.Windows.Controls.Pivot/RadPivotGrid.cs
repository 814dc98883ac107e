// Stand-in for Telerik UI for WPF pivot controls (Telerik.Windows.Controls.Pivot): the pivot grid, a
// read-only DataGrid showing the table its data provider builds, and the field list, a TreeView of
// the fields the provider's items offer. Both follow the provider's refreshes.
using System;
using System.Windows.Controls;
using Telerik.Pivot.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Both controls only show what a LocalDataSourceProvider has built and stay empty for any
    /// other provider; in this stub the pivot grid stores VerticalLayout but never applies it,
    /// unlike Telerik's grid, which arranges its row headers by it.
    /// </summary>
    public enum PivotLayoutType
    {
        Outline,
        Tabular
    }

    public class RadPivotGrid : DataGrid
    {
        private DataProviderBase _dataProvider;

        public RadPivotGrid()
        {
            IsReadOnly = true;
        }

        public PivotLayoutType VerticalLayout { get; set; }

        public DataProviderBase DataProvider
        {
            get { return _dataProvider; }
            set
            {
                if (_dataProvider != null)
                    _dataProvider.StatusChanged -= OnProviderChanged;
                _dataProvider = value;
                if (_dataProvider != null)
                    _dataProvider.StatusChanged += OnProviderChanged;
                OnProviderChanged(this, EventArgs.Empty);
            }
        }

        private void OnProviderChanged(object sender, EventArgs e)
        {
            var local = _dataProvider as LocalDataSourceProvider;
            ItemsSource = local == null || local.Results == null ? null : local.Results.DefaultView;
        }
    }

    public class RadPivotFieldList : TreeView
    {
        private DataProviderBase _dataProvider;

        public DataProviderBase DataProvider
        {
            get { return _dataProvider; }
            set
            {
                if (_dataProvider != null)
                    _dataProvider.StatusChanged -= OnProviderChanged;
                _dataProvider = value;
                if (_dataProvider != null)
                    _dataProvider.StatusChanged += OnProviderChanged;
                OnProviderChanged(this, EventArgs.Empty);
            }
        }

        private void OnProviderChanged(object sender, EventArgs e)
        {
            var local = _dataProvider as LocalDataSourceProvider;
            ItemsSource = local == null || local.Fields == null ? null : local.Fields.Children;
        }
    }
}
