/*
 * Tree node with a three-state check box. Setting IsChecked pushes a true or false value down to
 * all descendants, then asks the parent to recompute its state from its children, and this repeats
 * up to the root. Null means the children disagree. Upward propagation needs Parent to be set,
 * because adding to Children does not set it. GetAllDescendents flattens a subtree.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement
{
    public class NodeViewModel : ViewModelBase
    {
        private readonly ObservableCollection<NodeViewModel> _children = new ObservableCollection<NodeViewModel>();

        private bool? _isChecked;

        private string _name;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // This early return ends the upward walk: a parent whose recomputed state is unchanged
            // does not notify its own parent.
            if (value == _isChecked)
                return;

            _isChecked = value;

            // A null (mixed) value is never pushed down, so the children keep their individual
            // states.
            if (updateChildren && _isChecked.HasValue)
            {
                // Children are told not to update their parent, because this node is that parent
                // and would otherwise be recomputed once per child partway through the cascade.
                Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));
            }

            if (updateParent && Parent != null)
                Parent.VerifyCheckState();

            // The event is raised last, after descendants and ancestors have already been updated.
            RaisePropertyChanged(() => IsChecked);
        }

        public ObservableCollection<NodeViewModel> Children
        {
            get
            {
                return _children;
            }
        }

        public NodeViewModel Parent { get; set; }

        public object Content {get; set;}

        /// <summary>
        /// The state is true if all children are true, false if all are false, and null if they
        /// differ or there are no children. For example, children true and false give null. The
        /// update skips children so they are not overwritten, but it continues upward.
        /// </summary>
        internal void VerifyCheckState()
        {
            bool? state = null;
            for (var i = 0; i < Children.Count; i++)
            {
                var current = Children[i].IsChecked;

                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            SetIsChecked(state, false, true);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        public IList<NodeViewModel> GetAllDescendents()
        {
            var list = new List<NodeViewModel> { this};
            // The order is pre-order: the node first, then each child's subtree in turn. For the
            // sample root this gives My Page, Reports, Report query, Balance query.
            list.AddRange(Children.SelectMany(node => node.GetAllDescendents()));
            return list;
        }

    }

    public static class ExtensionMethod
    {
        /// <summary>
        /// This runs eagerly over any sequence, so it also works on an ObservableCollection, which
        /// has no ForEach of its own.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> enumerable, System.Action<T> action)
        {
            foreach (T item in enumerable)
            {
                action(item);
            }
        }
    }
}
