/*
 * A tree node that keeps a link to its parent and a list of child nodes, plus expanded, selected
 * and enabled flags that raise change notification on every set, even when the value is the same.
 * Outside code sees the children only through a read-only view; AddChild, RemoveChild,
 * ClearChildren and AddChildrenRange are the way to change them, and they set or clear each
 * child's Parent as they go. BuildChildren walks the tree depth-first: the overridable
 * BuildNodeChildren fills this node, then each child it created builds its own subtree. IsMatch
 * returns false here, so subclasses decide what matches a filter.
 */
#region Using Directives

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF.Common.ViewModel
{
    /// <summary>
    /// Base class for tree node ViewModel classes.
    /// </summary>
    public class NodeViewModel : ViewModelBase
    {
        public NodeViewModel()
        {
            // The read-only wrapper is a view over _children, not a copy, so every AddChild or
            // RemoveChild shows through Children and raises collection-change events for bound
            // controls.
            _readonlyCollection = new ReadOnlyObservableCollection<NodeViewModel>(_children);
        }

        #region Parent

        /// <summary>
        /// Gets/sets the parent node of this object.
        /// </summary>
        public NodeViewModel Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                RaisePropertyChanged("Parent");
            }
        }
        private NodeViewModel _parent;

        #endregion

        #region Children

        /// <summary>
        /// Returns the child objects of this node.
        /// </summary>
        public ReadOnlyObservableCollection<NodeViewModel> Children
        {
            get { return _readonlyCollection; }
        }

        private readonly ReadOnlyObservableCollection<NodeViewModel> _readonlyCollection;
        private readonly ObservableCollection<NodeViewModel> _children = new ObservableCollection<NodeViewModel>();

        #endregion

        #region IsExpanded

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        private bool _isExpanded;

        #endregion


        #region IsSelected

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private bool _isSelected;

        #endregion

        #region IsEnabled
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }
        private bool _isEnabled = true;
        #endregion

        public virtual bool IsMatch(string filter)
        {
            return false;
        }

        public void AddChild(NodeViewModel child)
        {
            if (child != null)
            {
                // A null child is ignored. Parent is set before the child enters the list, so
                // handlers reacting to the collection change already see the parent.
                child.Parent = this;
                _children.Add(child);
            }
        }

        public void RemoveChild(NodeViewModel child)
        {
            if (child != null)
            {
                // Parent is cleared even if the child was not in this node's list; Remove then
                // does nothing.
                child.Parent = null;
                _children.Remove(child);
            }
        }

        public void ClearChildren()
        {
            // ToList takes a snapshot because RemoveChild changes the underlying collection, and
            // changing it while enumerating it directly would throw.
            foreach (NodeViewModel child in Children.ToList())
            {                
                RemoveChild(child);
            }            
        }


        public void AddChildrenRange(IEnumerable<NodeViewModel> children)
        {
            // Null entries are skipped by AddChild, but a null sequence throws here.
            foreach (var child in children)
            {
                AddChild(child);
            }
        }

        public void BuildChildren()
        {
            // The node's own children must exist before the loop, so nodes created by the override
            // are built in turn; a root that creates two children leads to each of them running
            // BuildNodeChildren for its own level.
            BuildNodeChildren();

            foreach (var child in Children)
            {
                child.BuildChildren();
            }
        }

        /// <summary>
        /// The default adds nothing, so a node that does not override it stays a leaf.
        /// </summary>
        protected virtual void BuildNodeChildren() { }
    }
}
