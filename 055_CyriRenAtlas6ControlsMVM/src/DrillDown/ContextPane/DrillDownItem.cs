/*
 * Wraps a ContextInfo and keeps a read-only ProjectViewModel for its drill-down project in step
 * with it. Update compares the incoming context with the current one through IsEqual and rebuilds
 * the view model only on a difference, returning whether it did. ForceUpdate rebuilds every time.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown;
using CyriRen.Atlas6.Controls.MVM.Projects;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane
{
    public class DrillDownItem
    {
        public DrillDownItem(ContextInfo context)
        {
            Info = context;
        }

        public ContextInfo Info { get; private set; }

        /// <summary>
        /// Info is replaced even when nothing changed, so the newest instance is always held. The
        /// method returns true only when IsEqual reported a difference.
        /// </summary>
        public bool Update(ContextInfo context)
        {
            var isChanged = !Info.IsEqual(context);

            Info = context;
            if (isChanged)
            {
                var project = Info.GetDrillDown();
                DrillDownProject = project != null ? CreateProjectViewModel(project) : null;
            }
            else
            {
                DrillDownProject = DrillDownProject;
            }
            return isChanged;
        }

        public ProjectViewModel DrillDownProject { get; set; }

        public void ForceUpdate(ContextInfo context)
        {
            Info = context;
            var project = Info.GetDrillDown();
            DrillDownProject = project != null ? CreateProjectViewModel(project) : null;
        }

        /// <summary>
        /// Each view model is put into read-only mode before it is returned. A null project gives a
        /// null DrillDownProject.
        /// </summary>
        private static ProjectViewModel CreateProjectViewModel(Project project)
        {
            if (project == null)
            {
                return null;
            }
            var viewModel = new ProjectViewModel(project);
            viewModel.SetIsReadOnly(true);
            return viewModel;
        }
    }
}
