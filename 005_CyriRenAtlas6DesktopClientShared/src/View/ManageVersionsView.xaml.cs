/*
 * Code-behind for a view tied to ManageVersionsViewModel through the ViewModelDataType attribute,
 * plus a static property that builds a sample view model over three versions.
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
    /// Interaction logic for ManageVersionsView.xaml
    /// </summary>
    [Controls.ViewModelDataType(typeof(MVM.ViewModel.Dialog.ManageVersionsViewModel))]
    public partial class ManageVersionsView : UserControl
    {
        public ManageVersionsView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each read builds a new ManageVersionsViewModel, so no two callers share an instance. The
        /// list holds three ProjectVersion objects set only by Description, followed by two
        /// callbacks that do nothing: one takes the version list and one takes a single version.
        /// </summary>
        public static MVM.ViewModel.Dialog.ManageVersionsViewModel ManageVersionsViewModel
        {
            get
            {
                return new MVM.ViewModel.Dialog.ManageVersionsViewModel(new List<CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ProjectVersion>()
                {
                    new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ProjectVersion()
                    {
                        Description = "Project description 1"
                    },
                    new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ProjectVersion()
                    {
                        Description = "Project description 2"
                    },
                    new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ProjectVersion()
                    {
                        Description = "Project description 3"
                    }
                },
                projectVersions =>
                {
                },
                projectVersion =>
                {
                });
            }
        }
    }
}
