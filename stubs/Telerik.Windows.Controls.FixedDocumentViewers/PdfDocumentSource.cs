// Stand-in for Telerik UI for WPF PDF viewer (Telerik.Windows.Documents.Fixed): a PDF given as a
// stream, read into a fixed document for a viewer; and the viewer's event data.
using System;
using System.IO;
using Telerik.Windows.Documents.Fixed.FormatProviders;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Windows.Documents.Fixed.Model;

namespace Telerik.Windows.Documents.Fixed
{
    public class PdfDocumentSource
    {
        public PdfDocumentSource(Stream stream)
        {
            Document = new PdfFormatProvider(stream, FormatProviderSettings.ReadOnDemand).Import();
        }

        public RadFixedDocument Document { get; private set; }
    }

    public class DocumentChangedEventArgs : EventArgs
    {
    }

    public class ScaleFactorChangedEventArgs : EventArgs
    {
    }

    public class CurrentPageChangedEventArgs : EventArgs
    {
    }
}
