using CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.LinkVisualisation
{
    /// <summary>
    /// Link Visualisation Callback.
    /// Callback used to retrieve Link Builders from that view.
    /// </summary>
    public interface ILinkVisualisationCallback
    {
        /// <summary>
        /// Get link builders used to construct the Diagram.
        /// </summary>
        List<LinkBuilderViewModel> GetLinkBuilders();
    }
}
