/*
 * Pairs one PowerPoint presentation with the shared custom task pane collection, which is handed
 * to DocumentWrapperBase.
 */
using CyriRen.Atlas6.AddIn.Base;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;


namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    public class PresentationDocumentWrapper : DocumentWrapperBase
    {
        public PresentationDocumentWrapper(Presentation presentation, CustomTaskPaneCollection customTaskPanes)
            : base(customTaskPanes)
        {
            Presentation = presentation;
        }

        private Presentation Presentation { get; set; }
    }

}
