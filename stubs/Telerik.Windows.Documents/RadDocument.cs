// Stand-in for Telerik UI for WPF document model (Telerik.Windows.Documents.Model.RadDocument): a
// document as the format providers import and export it, held as its paragraphs of plain text.
using System.Collections.Generic;

namespace Telerik.Windows.Documents.Model
{
    public class RadDocument
    {
        public RadDocument()
        {
            Paragraphs = new List<string>();
        }

        public List<string> Paragraphs { get; private set; }
    }
}
