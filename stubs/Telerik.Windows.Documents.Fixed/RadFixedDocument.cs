// Stand-in for Telerik UI for WPF fixed documents (Telerik.Windows.Documents.Fixed.Model): a fixed
// document, its pages with their size and the words on them, placed in device-independent units
// from the page's top left corner.
using System.Collections.Generic;

namespace Telerik.Windows.Documents.Fixed.Model
{
    public class RadFixedDocument
    {
        public RadFixedDocument()
        {
            Pages = new List<RadFixedPage>();
        }

        public List<RadFixedPage> Pages { get; private set; }
    }

    public class RadFixedPage
    {
        public RadFixedPage()
        {
            Words = new List<FixedWord>();
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public List<FixedWord> Words { get; private set; }
    }

    public class FixedWord
    {
        public string Text { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Height { get; set; }
    }
}
