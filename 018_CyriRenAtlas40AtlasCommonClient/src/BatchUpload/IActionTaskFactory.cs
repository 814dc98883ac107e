using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    /// <summary>
    /// Supplies the action task templates a document supports and matches an action task back to
    /// its template.
    /// </summary>
    public interface IActionTaskFactory
    {
        /// <summary>
        /// Get list of task template that is supported by this document
        /// </summary>
        List<ActionTaskTemplate> GetSupportedTasks();

        /// <summary>
        /// Find template corresponding to the action task
        /// </summary>
        ActionTaskTemplate FindTemplate(ActionTask actionTask);

    }
}
