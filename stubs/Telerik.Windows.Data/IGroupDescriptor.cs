// Stand-in for Telerik UI for WPF data (Telerik.Windows.Data): a description of how items are
// grouped.
namespace Telerik.Windows.Data
{
    public interface IGroupDescriptor
    {
    }
}
