// Stand-in for Telerik UI for WPF diagram extensions (Telerik.Windows.Controls.Diagrams.Extensions):
// the graph a diagram shows, its nodes and the links between them as observable collections.
using System.Collections.ObjectModel;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    public class ObservableGraphSourceBase<TNode, TLink> where TLink : ILink
    {
        public ObservableGraphSourceBase()
        {
            InternalItems = new ObservableCollection<TNode>();
            InternalLinks = new ObservableCollection<TLink>();
        }

        public ObservableCollection<TNode> InternalItems { get; private set; }

        public ObservableCollection<TLink> InternalLinks { get; private set; }

        public virtual void AddNode(TNode node)
        {
            InternalItems.Add(node);
        }

        public virtual void AddLink(TLink link)
        {
            InternalLinks.Add(link);
        }

        public virtual void Clear()
        {
            InternalLinks.Clear();
            InternalItems.Clear();
        }
    }
}
