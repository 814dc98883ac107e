// Stand-in for Telerik UI for WPF document layout (Telerik.Windows.Documents.Layout): paragraph
// alignment, named as WPF's TextAlignment.
namespace Telerik.Windows.Documents.Layout
{
    public enum RadTextAlignment
    {
        Left,
        Right,
        Center,
        Justify
    }
}
