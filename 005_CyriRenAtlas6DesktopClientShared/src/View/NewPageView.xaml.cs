/*
 * Code-behind for a view tied to NewPageViewModel, with a static property that yields a view model
 * initialized for the Rich project type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Controls=CyriRen.Atlas6.Controls;
using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for NewPageView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.NewPageViewModel))]
    public partial class NewPageView : UserControl
    {
        public NewPageView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Builds and initializes a new view model on every read.
        /// </summary>
        public static MVM.ViewModel.Dialog.NewPageViewModel SampleData
        {
            get
            {
                try
                {
                    var viewModel = new MVM.ViewModel.Dialog.NewPageViewModel();
                    viewModel.Initialize(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ProjectType.Rich);
                    return viewModel;
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown as a plain Exception whose message is the full
                    // ex.ToString() text, including the original type, message and stack trace.
                    throw new Exception(ex.ToString());
                }
            }
        }
    }
}
