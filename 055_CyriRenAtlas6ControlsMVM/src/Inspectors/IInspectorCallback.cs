/*
 * Host services for an inspector: the controller, its task pane, popups, and notice when a client
 * query is updated or merged.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public interface IInspectorCallback
    {
        IAtlasController Atlas { get; }

        AtlasTaskPane Pane { get; }

        void ShowPopup(ShowDialogParameter parameter);

        void OnUpdated(ClientQuery query);

        void OnMergeQuery(ClientQuery query);
    }
}
