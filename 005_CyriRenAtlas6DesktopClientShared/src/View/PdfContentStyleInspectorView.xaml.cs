/*
 * Code-behind for the view that the ViewModelDataType attribute pairs with
 * PdfContentStyleInspectorViewModel; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;
using Controls=CyriRen.Atlas6.Controls;
using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for PdfContentStyleInspectorView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.PdfContentStyleInspectorViewModel))]
    public partial class PdfContentStyleInspectorView : UserControl
    {
        public PdfContentStyleInspectorView()
        {
            this.InitializeComponent();
        }
    }
}
