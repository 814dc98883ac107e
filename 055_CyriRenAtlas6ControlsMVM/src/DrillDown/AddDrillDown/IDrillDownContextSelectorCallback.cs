/*
 * Notifications from a drill-down context selector: a context was chosen, a new project was named
 * for it, an existing project was set on it, or its drill-down was removed.
 */
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient.AddIn.Common;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public interface IDrillDownContextSelectorCallback
    {
        void OnNewDrillDownProject(ContextInfo context, string name);
        void OnSetDrillDownProject(ContextInfo context, Project project);
        void OnContextSelected(ContextInfo context);
        void RemoveDrillDown(ContextInfo context);
    }
}
