// Stand-in for Telerik UI for WPF diagram core (Telerik.Windows.Diagrams.Core): a link of a
// diagram graph source, joining a source item to a target item.
namespace Telerik.Windows.Diagrams.Core
{
    public interface ILink
    {
        object Source { get; set; }

        object Target { get; set; }
    }

    public interface ILink<T> : ILink
    {
        new T Source { get; set; }

        new T Target { get; set; }
    }
}
