/*
 * Distinguishes showing all projects from showing one loaded project.
 */
namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public enum ViewState
    {
        AllProjects,
        LoadedProject
    }
}
