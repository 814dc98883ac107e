/*
 * Code-behind for a view tied to PageStyleInspectorViewModel, with two static properties that each
 * build a sample view model. The two samples differ only in the layout options inspector attached
 * to it, canvas or dashboard.
 */
using System.Windows;
using System.Windows.Controls;
using Controls=CyriRen.Atlas6.Controls;

using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for PageStyleInspectorView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.PageStyleInspectorViewModel))]
    public partial class PageStyleInspectorView : UserControl
    {
        public PageStyleInspectorView()
        {
            this.InitializeComponent();
        }

        public static MVM.ViewModel.PageStyleInspectorViewModel SampleCanvas
        {
            get
            {
                var viewModel=MVM.ViewModel.PageStyleInspectorViewModel.CreateSample();
                // The inspector is constructed with two nulls and the same view model it is then
                // assigned to.
                viewModel.PageLayoutOptions = new MVM.ViewModel.CanvasLayoutOptionsInspector(null,null,viewModel);
                return viewModel;
            }
        }

        public static MVM.ViewModel.PageStyleInspectorViewModel SampleDashboard
        {
            get
            {
                var viewModel = MVM.ViewModel.PageStyleInspectorViewModel.CreateSample();
                viewModel.PageLayoutOptions = new MVM.ViewModel.DashboardLayoutOptionsInspector(null,null,viewModel);
                return viewModel;
            }
        }
    }
}
