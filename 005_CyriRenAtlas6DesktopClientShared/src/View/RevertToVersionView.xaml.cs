/*
 * Code-behind for a view tied to RevertToVersionViewModel, with a static property that supplies a
 * sample view model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Controls=CyriRen.Atlas6.Controls;
using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for RevertToVersionView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.RevertToVersionViewModel))]
    public partial class RevertToVersionView : UserControl
    {
        public RevertToVersionView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each read builds a new view model over an empty version list, with a callback for a
        /// chosen version that does nothing.
        /// </summary>
        public static MVM.ViewModel.Dialog.RevertToVersionViewModel RevertToVersionViewModel
        {
            get
            {
                return new MVM.ViewModel.Dialog.RevertToVersionViewModel(new List<CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ProjectVersion>(),
                    projectVersion =>
                    {
                    });
            }
        }
    }
}
