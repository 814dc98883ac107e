/*
 * Opens a workbook for editing and adds one hidden task pane web extension whose property bag
 * holds each query entry's XML under its query id. The extension part is created first, so its
 * relationship id can be referenced by the pane appended to the workbook's pane list; disposing
 * the document saves both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Scheduler.MVM.Reporter;
using DocumentFormat.OpenXml.Office2013.WebExtension;
using DocumentFormat.OpenXml.Office2013.WebExtentionPane;
using DocumentFormat.OpenXml.Packaging;

namespace CyriRen.Atlas6.WebExtensions
{
    /// <summary>
    /// Hands a workbook's queries to the Atlas web add-in: one task pane web extension whose
    /// properties hold each query entry's XML under the query id.
    /// </summary>
    public static class Publish
    {
        public const string StoreReferenceId = "CyriRen.Atlas6";

        public static void Document(string fileName, IEnumerable<AtlasQueryEntry> queryEntries)
        {
            using (var document = SpreadsheetDocument.Open(fileName, true))
            {
                // An existing taskpanes part is reused, so each call adds another pane and
                // extension rather than replacing earlier ones.
                var taskpanes = document.WebExTaskpanesPart ?? document.AddWebExTaskpanesPart();
                var extensionPart = taskpanes.AddNewPart<WebExtensionPart>();
                extensionPart.WebExtension = new WebExtension(
                    new WebExtensionStoreReference { Id = StoreReferenceId, Version = "1.0.0.0", Store = "omex", StoreType = "OMEX" },
                    new WebExtensionReferenceList(),
                    new WebExtensionPropertyBag(queryEntries.Select(entry => new WebExtensionProperty { Name = entry.QueryDetails.Id, Value = Util.GetXml(entry, false) })),
                    new WebExtensionBindingList(),
                    new Snapshot())
                {
                    // Each extension gets a fresh GUID, upper-cased and wrapped in braces.
                    Id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}"
                };

                // A newly added taskpanes part has no root element yet, so one is created before
                // the pane is appended.
                taskpanes.Taskpanes = taskpanes.Taskpanes ?? new Taskpanes();
                taskpanes.Taskpanes.AppendChild(new WebExtensionTaskpane(new WebExtensionPartReference { Id = taskpanes.GetIdOfPart(extensionPart) })
                {
                    DockState = "right",
                    Visibility = false,
                    Width = 350D,
                    Row = 1U
                });
            }
        }
    }
}
