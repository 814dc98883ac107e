// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.v12.2): the sort state of a field and how
// record containers are made.
namespace Infragistics.Windows.Controls
{
    public enum SortStatus
    {
        NotSorted,
        Ascending,
        Descending
    }

    public enum ItemContainerGenerationMode
    {
        Recycle,
        LazyLoad
    }
}
