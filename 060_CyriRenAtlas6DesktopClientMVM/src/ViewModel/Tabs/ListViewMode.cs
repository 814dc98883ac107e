using System.Windows;
using System.Windows.Controls.Primitives;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.Utility;
using CyriRen.Atlas6.Controls.MVM.ContentList;
using CyriRen.Atlas6.Controls.MVM.Projects.Notifications;
using CyriRen.Atlas6.Controls.Pagination;
using CyriRen.Atlas6.Shared.Provide;
using CyriRen.Atlas6.Widget.ModelView.ViewModel;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs
{
    /// <summary>
    /// Thumbnail is the default, at 0.
    /// </summary>
    public enum ListViewMode
    {
        Thumbnail,
        Details
    }

}
