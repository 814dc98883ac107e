/*
 * Code-behind for the view paired with LookupContextItemViewModel. It adjusts the columns a
 * DataGrid auto-generates: headers and visibility come from the source DataTable, the selection
 * column is hidden, and width is shared evenly.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas6.CommonClient.Common.Styles;
using CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane;

namespace CyriRen.Atlas6.Controls.DrillDown.DrillDownBuilder
{
    /// <summary>
    /// Interaction logic for LookupContextItemView.xaml
    /// </summary>
    [ViewModelDataType(typeof(LookupContextItemViewModel))]
    public partial class LookupContextItemView : UserControl
    {

        public LookupContextItemView()
        {
            InitializeComponent();
        }

        private void OnGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            try
            {
                // Header and visibility changes apply only when the grid is bound to a DataView.
                // Other sources keep the generated defaults.
                var view = ((DataGrid)sender).ItemsSource as DataView;
                if (view != null)
                {
                    var viewColumn = view.Table.Columns[e.PropertyName];
                    e.Column.Header = viewColumn.Caption;
                    if (viewColumn.ExtendedProperties.ContainsKey(LookupContextItemViewModel.VisiblePropertyKey))
                    {
                        // The extended property must hold a bool. False collapses the column while
                        // keeping it in the grid.
                        var visible = (bool)viewColumn.ExtendedProperties[LookupContextItemViewModel.VisiblePropertyKey];
                        e.Column.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                    }
                }

                if (e.PropertyName.Equals(LookupContextItemViewModel.IsSelectedPropertyName))
                {
                    e.Cancel = true;
                }
                else
                {
                    // A star width of 1 on every shown column makes them split the grid width
                    // equally.
                    e.Column.Width = (DataGridLength)new DataGridLengthConverter().ConvertFromString("*");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so generation continues and the column keeps
                // whatever was set before the failure.
                CyriRen.Atlas6.Common.AtlasEventLog.Write("Unexpected exception while preprocessing generated lookup columns",
                                           ex, EventLogEntryType.Error);
                
            }
        }
    }
}
