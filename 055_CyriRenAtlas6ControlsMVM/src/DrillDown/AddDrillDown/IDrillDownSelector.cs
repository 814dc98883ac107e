/*
 * ShowDesigner takes a project and an Action<Project> callback that receives a project. Apply
 * takes a project directly, and ShowPopup shows a dialog.
 */
using System;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public interface IDrillDownSelector
    {
        void ShowDesigner(Project project, Action<Project> applyCallback);
        void ShowPopup(ShowDialogParameter parameter);
        void Apply(Project project);
    }
}
