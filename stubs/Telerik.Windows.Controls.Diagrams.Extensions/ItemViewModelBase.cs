// Stand-in for Telerik UI for WPF diagram extensions (Telerik.Windows.Controls.Diagrams.Extensions):
// the base of diagram node and link view models, raising property changes by name or expression;
// a node has a size.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Telerik.Windows.Controls.Diagrams.Extensions.ViewModels
{
    public abstract class ItemViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }

    public class NodeViewModelBase : ItemViewModelBase
    {
        private double _width;
        private double _height;

        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                OnPropertyChanged("Height");
            }
        }
    }

    public class LinkViewModelBase<T> : ItemViewModelBase, Telerik.Windows.Diagrams.Core.ILink<T>
        where T : NodeViewModelBase
    {
        public T Source { get; set; }

        public T Target { get; set; }

        object Telerik.Windows.Diagrams.Core.ILink.Source
        {
            get { return Source; }
            set { Source = (T)value; }
        }

        object Telerik.Windows.Diagrams.Core.ILink.Target
        {
            get { return Target; }
            set { Target = (T)value; }
        }
    }
}
