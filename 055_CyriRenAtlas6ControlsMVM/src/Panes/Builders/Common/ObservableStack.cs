/*
 * A stack over ObservableCollection whose top is the last element, so pushes and pops raise the
 * usual collection change events.
 */
using System.Collections.ObjectModel;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common
{
    public class ObservableStack<T> : ObservableCollection<T>
    {
        public void Push(T item)
        {
            this.Add(item);
        }

        public T Pop()
        {
            // On an empty stack, Pop and Peek index -1 and throw ArgumentOutOfRangeException.
            T itemPopped = this[this.Count - 1];
            this.RemoveAt(this.Count - 1);
            return itemPopped;
        }

        public T Peek()
        {
            return this[this.Count - 1];
        }
    }
}
