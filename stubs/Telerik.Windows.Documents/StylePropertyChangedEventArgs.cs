// Stand-in for Telerik UI for WPF documents (Telerik.Windows.Documents): the new formatting value of
// the selection.
using System;

namespace Telerik.Windows.Documents
{
    public class StylePropertyChangedEventArgs<T> : EventArgs
    {
        public StylePropertyChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; private set; }
    }
}
