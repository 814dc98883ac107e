/*
 * Sort and group choices for page and project lists. Only the project enums include None, which as
 * value 0 is their default; a PageSortProperty defaults to PageNumber.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs
{
    public enum PageSortProperty
    {
        PageNumber,
        Name
    }

    public enum ProjectSortProperty
    {
        None,
        Name,
        DateModified,
        DateCreated
    }

    public enum ProjectGroupProperty
    {
        None,
        ProjectType,
        DateModified,
        DateCreated
    }
}
