// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.ExcelExporter.v12.2): exports
// a grid to a worksheet, a header row of the column headers and one row per item.
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using Infragistics.Documents.Excel;

namespace Infragistics.Windows.DataPresenter.ExcelExporter
{
    public class ExportOptions
    {
    }

    public class DataPresenterExcelExporter
    {
        /// <summary>
        /// The options are ignored, and only column headers and raw values of bound columns are
        /// written; the Infragistics exporter applies its export options and the cells' formatting.
        /// </summary>
        public void Export(XamDataGrid dataPresenter, Worksheet worksheet, ExportOptions options)
        {
            for (int column = 0; column < dataPresenter.Columns.Count; column++)
            {
                worksheet.Rows[0].Cells[column].Value = dataPresenter.Columns[column].Header;
            }
            int row = 1;
            foreach (object item in dataPresenter.Items)
            {
                for (int column = 0; column < dataPresenter.Columns.Count; column++)
                {
                    var boundColumn = dataPresenter.Columns[column] as DataGridBoundColumn;
                    var binding = boundColumn == null ? null : boundColumn.Binding as Binding;
                    if (binding != null && binding.Path != null)
                    {
                        PropertyDescriptor property = TypeDescriptor.GetProperties(item)[binding.Path.Path];
                        if (property != null)
                        {
                            worksheet.Rows[row].Cells[column].Value = property.GetValue(item);
                        }
                    }
                }
                row++;
            }
        }
    }
}
