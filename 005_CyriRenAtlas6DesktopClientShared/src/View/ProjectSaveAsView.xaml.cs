/*
 * Code-behind for the view that the ViewModelDataType attribute pairs with ProjectSaveAsViewModel;
 * the constructor only loads its XAML.
 */
using System.Windows.Controls;
using Controls=CyriRen.Atlas6.Controls;
using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for ProjectSaveAsView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.ProjectSaveAsViewModel))]
    public partial class ProjectSaveAsView : UserControl
    {
        public ProjectSaveAsView()
        {
            this.InitializeComponent();
        }
    }
}
