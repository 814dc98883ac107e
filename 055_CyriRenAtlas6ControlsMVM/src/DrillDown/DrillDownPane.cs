/*
 * Shows or hides the Atlas task pane depending on whether the active selection has a drill-down
 * context. The constructor builds a ContextPaneViewModel. That view model gets the pane's
 * Navigation and a callback that saves drill-down changes back through the controller. When there
 * is a context, ShowContextPane resets navigation to hold only the context pane, refreshes it and
 * makes the task pane visible.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown;
using CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane;
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown
{
    public class DrillDownPane
    {
        public DrillDownPane(IAtlasController atlas, AtlasTaskPane pane)
        {
            Pane = pane;
            Atlas = atlas;
            // This must come after Pane and Atlas are assigned, because CreateContextPane reads
            // Navigation from Pane and also passes Atlas.
            ContextPane = CreateContextPane();
        }

        private IAtlasController Atlas { get; set; }
        private ContextPaneViewModel ContextPane { get; set; }
        private AtlasTaskPane Pane { get; set; }

        private Common.Navigation Navigation
        {
            get { return Pane.Navigation; }
        }

        public void ShowContextPane()
        {
            //if there is a drill down context show the context pane, otherwise hide the pane.
            if (Atlas.AtlasAddIn.GetDrillDownContext(Atlas.Core.GetActiveSelection()) != null)
            {
                Navigation.Clear();
                Navigation.Push(ContextPane);
                Navigation.SetActive(ContextPane, false);
                var pane = GetOrCreatePane();

                ContextPane.Update();
                pane.Visible = true;
            }
            else
            {
                // With no context, the pane is hidden only if it is visible, so a pane that is
                // already hidden is left as it is.
                var pane = GetOrCreatePane();
                if (pane.Visible)
                {
                    pane.Visible = false;
                }
            }
        }

        private ContextPaneViewModel CreateContextPane()
        {
            return new ContextPaneViewModel(Atlas, Navigation, OnDrillDownUpdateCallback);
        }

        private IAtlasTaskPane GetOrCreatePane()
        {
            return Pane.GetTaskPane();
        }

        /// <summary>
        /// Passed to the context pane so that each drill-down change it reports is saved through
        /// SaveContextDrillDown.
        /// </summary>
        private void OnDrillDownUpdateCallback(ContextInfo contextInfo)
        {
            contextInfo.SaveContextDrillDown(Atlas);
        }
    }
}
