/*
 * Lists the Project objects treated as formula projects, as a separate contract.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.DocumentQueryManager
{
    public interface IFormulaDocumentQueryManager
    {
        List<Project> GetFormulaProjects();
    }
}
