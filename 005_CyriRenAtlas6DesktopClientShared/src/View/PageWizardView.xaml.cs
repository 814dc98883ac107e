/*
 * Code-behind for a single view that four ViewModelDataType attributes share among the copy,
 * export, import and duplicate page view models. All four view model types therefore map to the
 * same XAML layout, and the constructor only loads that markup.
 */
using System.Windows.Controls;
using Controls=CyriRen.Atlas6.Controls;
using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for PageWizardView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.PageManagement.CopyPageWizardViewModel))]
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.PageManagement.ExportPagesViewModel))]
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.PageManagement.ImportPagesViewModel))]
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.PageManagement.DuplicatePageViewModel))]
    public partial class PageWizardView : UserControl
    {
        public PageWizardView()
        {
            this.InitializeComponent();
        }
    }
}
