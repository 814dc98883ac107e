/*
 * Two list display modes, thumbnails or details; Thumbnail is value 0, the default.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs
{
    public enum ListViewMode
    {
        Thumbnail,
        Details
    }

}
