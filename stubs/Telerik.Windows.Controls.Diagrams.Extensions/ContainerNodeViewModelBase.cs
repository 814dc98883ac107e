// Stand-in for Telerik UI for WPF diagram extensions (Telerik.Windows.Controls.Diagrams.Extensions):
// a diagram node that holds child items of one type.
using System.Collections.ObjectModel;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    public class ContainerNodeViewModelBase<T> : NodeViewModelBase
    {
        public ContainerNodeViewModelBase()
        {
            InternalItems = new ObservableCollection<T>();
        }

        public ObservableCollection<T> InternalItems { get; private set; }

        public virtual bool AddItem(object item)
        {
            if (!(item is T))
                return false;
            InternalItems.Add((T)item);
            return true;
        }

        public virtual bool RemoveItem(object item)
        {
            return item is T && InternalItems.Remove((T)item);
        }
    }
}
