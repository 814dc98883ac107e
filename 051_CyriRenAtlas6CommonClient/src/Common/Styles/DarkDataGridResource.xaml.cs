using System;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.CommonClient.Common.Styles
{
    public partial class DarkDataGridResource
    {
        public DarkDataGridResource()
        {
            InitializeComponent();
        }

        private void OnDataGridLoaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid != null)
            {
                grid.AutoGeneratingColumn += OnGridAutoGeneratingColumn;
            }
        }

        private void OnGridAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            OnAutoGeneratingColumn(e);
        }

        private static void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            var textColumn = e.Column as DataGridTextColumn;
            if (textColumn != null && textColumn.Binding != null)
            {
                // DateTime columns use the culture's short date pattern. Double and decimal
                // columns get two decimals with group separators, so 1234.5 shows as 1,234.50
                // under en-US. Other types and non-text columns keep their defaults.
                if (e.PropertyType == typeof(DateTime))
                {
                    textColumn.Binding.StringFormat = "{0:d}"; // short date
                }
                else if (e.PropertyType == typeof(double) || e.PropertyType == typeof(decimal))
                {
                    textColumn.Binding.StringFormat = "{0:N2}"; // number 0.00
                }
            }
        }

        private void OnGridExtAutoGeneratingColumn(object sender, GeneratingColumnEventArgs e)
        {
            OnAutoGeneratingColumn(e.EventArgs);
        }
    }
}
