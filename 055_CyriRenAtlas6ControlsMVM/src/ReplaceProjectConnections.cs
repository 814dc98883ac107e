/*
 * Collects the data connections of every query in a project so that ReplaceAll can rename them. It
 * then writes the project back through the supplied delegate, under the project's own name.
 */
using System.Linq;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ReplaceProjectConnections : ReplaceQueryConnectionsBase
    {
        private SaveProjectDelegate SaveProjectAction { get; }

        public ReplaceProjectConnections(Project project, SaveProjectDelegate saveProjectAction)
        {
            this.Project = project;
            SaveProjectAction = saveProjectAction;
            Connections = GetProjectConnections(project).ToList();
        }

        private Project Project { get; }

        protected override void SaveInDocument()
        {
            // With a null delegate, nothing is saved after renaming.
            SaveProjectAction?.Invoke(Project.Name, Project);
        }
    }
}
