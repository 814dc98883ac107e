// Stand-in for Telerik UI for WPF fixed document viewer (Telerik.Windows.Documents.Fixed.UI): how a
// viewer scales its pages and what the mouse does in it.
namespace Telerik.Windows.Documents.Fixed.UI
{
    public enum ScaleMode
    {
        Normal,
        FitToWidth,
        FitToPage
    }

    public enum FixedDocumentViewerMode
    {
        None,
        Pan,
        TextSelection
    }
}
