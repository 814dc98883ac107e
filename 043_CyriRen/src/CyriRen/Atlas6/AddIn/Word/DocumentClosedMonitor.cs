/*
 * Declares an event meant to report that a Word document was closed, and an event-args type
 * carrying that document; the monitor's constructor takes the Word application.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using Microsoft.Office.Interop.Word;
using System;

namespace CyriRen.Atlas6.AddIn.Word
{
    public sealed class DocumentClosedMonitor
    {
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        public DocumentClosedMonitor(Application application)
        {
        }
    }

    public sealed class DocumentClosedEventArgs : EventArgs
    {
        public Document Document { get; private set; }

        internal DocumentClosedEventArgs(Document document)
        {
            // Set once at construction; the private setter keeps handlers from swapping the
            // document.
            Document = document;
        }
    }
}
