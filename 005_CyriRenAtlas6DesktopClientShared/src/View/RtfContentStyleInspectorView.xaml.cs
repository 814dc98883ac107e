/*
 * Code-behind for the view that the ViewModelDataType attribute pairs with
 * RtfContentStyleInspectorViewModel; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;
using Controls=CyriRen.Atlas6.Controls;
using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for RtfContentStyleInspectorView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.RtfContentStyleInspectorViewModel))]
    public partial class RtfContentStyleInspectorView : UserControl
    {
        public RtfContentStyleInspectorView()
        {
            this.InitializeComponent();
        }
    }
}
