/*
 * Code-behind for the view that the ViewModelDataType attribute pairs with
 * ContentsToCopyViewModel; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;
using Controls=CyriRen.Atlas6.Controls;
using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for ContentsToCopyView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.PageManagement.ContentsToCopyViewModel))]
    public partial class ContentsToCopyView : UserControl
    {
        public ContentsToCopyView()
        {
            this.InitializeComponent();
        }
    }
}
