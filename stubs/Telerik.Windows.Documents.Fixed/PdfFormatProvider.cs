// Stand-in for Telerik UI for WPF fixed documents (Telerik.Windows.Documents.Fixed.FormatProviders
// and .Pdf): reads a PDF with PdfPig into a fixed document, each page's words placed where the PDF
// puts them (PDF points, from the bottom left, turned into WPF units from the top left).
using System.IO;
using System.Linq;
using Telerik.Windows.Documents.Fixed.Model;
using UglyToad.PdfPig;

namespace Telerik.Windows.Documents.Fixed.FormatProviders
{
    public enum FormatProviderSettings
    {
        ReadOnDemand,
        ReadAllAtOnce
    }
}

namespace Telerik.Windows.Documents.Fixed.FormatProviders.Pdf
{
    public class PdfFormatProvider
    {
        private const double PointsToUnits = 96.0 / 72.0;
        private readonly Stream _stream;

        public PdfFormatProvider(Stream stream, FormatProviderSettings settings)
        {
            _stream = stream;
        }

        public RadFixedDocument Import()
        {
            var document = new RadFixedDocument();
            using (var pdf = PdfDocument.Open(_stream))
            {
                foreach (var page in pdf.GetPages())
                {
                    var fixedPage = new RadFixedPage { Width = page.Width * PointsToUnits, Height = page.Height * PointsToUnits };
                    fixedPage.Words.AddRange(page.GetWords().Select(w => new FixedWord
                    {
                        Text = w.Text,
                        Left = w.BoundingBox.Left * PointsToUnits,
                        Top = (page.Height - w.BoundingBox.Top) * PointsToUnits,
                        Height = w.BoundingBox.Height * PointsToUnits
                    }));
                    document.Pages.Add(fixedPage);
                }
            }
            return document;
        }
    }
}
