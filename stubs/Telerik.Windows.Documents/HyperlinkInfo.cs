// Stand-in for Telerik UI for WPF document model (Telerik.Windows.Documents.Model): where a
// hyperlink points, an address or a bookmark in the document (anchor).
namespace Telerik.Windows.Documents.Model
{
    public class HyperlinkInfo
    {
        public string NavigateUri { get; set; }

        public bool IsAnchor { get; set; }
    }
}
