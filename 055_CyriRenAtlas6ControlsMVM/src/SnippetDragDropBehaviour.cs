/*
 * Coordinates dropping a snippet into the host application: starting a drag records the snippet,
 * and both the drop and the end of the drag try to finish the operation. Work happens only once
 * both the snippet and the drop info are present. It then asks the add-in for a drop runner,
 * imports the snippet, runs the first imported client query as an insert and opens its inspector
 * on the Data tab. State is cleared after a completed import or a cancel, so whichever of the drop
 * and drag-end calls comes second finds nothing to do.
 */
using System;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class SnippetDragDropBehaviour
    {
        private AtlasController Atlas { get; set; }
        public const string SnippetDropText = "AtlasSnippet";
        public SnippetDragDropBehaviour(AtlasController atlas)
        {
            Atlas = atlas;
        }

        public void OnAppDrop(IDropInfo info)
        {
            AppDrop = info;
            DoDragDrop();
        }

        private IDropInfo AppDrop { get; set; }

        /// <summary>
        /// Clears any drop info left from an earlier drag, so it cannot pair with the new snippet.
        /// </summary>
        public void OnDragBegin(AtlasSnippet snippet)
        {
            Reset();
            Snippet = snippet;
        }
        private void Reset()
        {
            Snippet = null;
            AppDrop = null;
        }

        private AtlasSnippet Snippet { get; set; }

        public void OnDragEnd()
        {
            DoDragDrop();
        }
        public void OnDragCancelled()
        {
            Reset();
        }

        private void DoDragDrop()
        {
            try
            {
                if (AppDrop == null || Snippet == null)
                    return;

                var dropRunner = Atlas.AtlasAddIn.GetDropRunner(AppDrop);
                if (dropRunner == null)
                    return;

                // Runs after the import finishes; QueryInSelection is assigned even when no
                // ClientQuery was imported, so it may become null.
                Action<System.Collections.Generic.IList<IQuery>> afterImport = (queries) =>
                {
                    Atlas.ImportUploadsAndBatchTasks(queries);
                    var imported = queries.OfType<ClientQuery>().FirstOrDefault();
                    Atlas.State.QueryInSelection = imported;
                    if (imported != null)
                    {
                        Atlas.RunQuery(dropRunner, new CommonClient.AddIn.Common.RunQueryParameter(imported).SetInsert());
                        var option = new Inspectors.ShowInspectorOption(true, true)
                        {
                            ActiveTab = Inspectors.InspectorTab.Data,
                            IsSnippet = false
                        };
                        Atlas.Core.SelectControl(imported.ContentControlTitle);
                        Atlas.ActiveNavigation.ShowInspector(imported, option);
                    }
                };
                Atlas.CreateImportBehaviour(afterImport).Import(Atlas, Snippet);
                Reset();
            }
            catch (Exception exc)
            {
                // Failures anywhere in the drop are shown to the user rather than thrown back to
                // the caller.
                Atlas.View.ShowErrorMessage("Failed to drop snippet", exc);
            }
        }
    }
}
