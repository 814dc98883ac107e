/*
 * A delegate that saves a Project under a name.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM
{
    public delegate void SaveProjectDelegate(string name, Project project);
}
