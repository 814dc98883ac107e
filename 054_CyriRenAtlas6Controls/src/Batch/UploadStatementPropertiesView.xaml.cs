/*
 * A code-behind-only WPF control whose layout comes entirely from its XAML; the attribute links it
 * to UploadStatementPropertiesViewModel.
 */
using CyriRen.Atlas6.Controls.MVM.Batch.Inspector;
using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Batch
{
    /// <summary>
    /// Interaction logic for UploadStatementPropertiesView.xaml
    /// </summary>
    [ViewModelDataType(typeof(UploadStatementPropertiesViewModel))]
    public partial class UploadStatementPropertiesView : UserControl
    {
        public UploadStatementPropertiesView()
        {
            // Loads the XAML markup; without this call the control shows no content.
            InitializeComponent();
        }
    }
}
