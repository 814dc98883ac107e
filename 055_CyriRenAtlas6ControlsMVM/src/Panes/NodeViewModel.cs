/*
 * Defines a tree node view model for bindable hierarchies: each node has a label, expand and
 * select flags that raise change notifications, and an observable list of children. Adding a node
 * to a parent's Children sets its Parent to that parent. EnumerateNodes flattens a tree
 * depth-first.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Panes
{
    public class NodeViewModel : ViewModelBase
    {
        public ObservableCollection<NodeViewModel> Children { get { return _children; } }
        public NodeViewModel Parent { get; set; }
        
        private readonly ObservableCollection<NodeViewModel> _children = new ObservableCollection<NodeViewModel>();

        public NodeViewModel()
        {
            // Only added items get their Parent set; a removed child keeps whatever Parent it had,
            // and a Reset carries no NewItems, so it changes no Parent.
            Children.CollectionChanged += (sender, e) =>
                                          {
                                              if (e.NewItems != null)
                                              {
                                                  foreach (NodeViewModel item in e.NewItems.OfType<NodeViewModel>())
                                                  {
                                                      item.Parent = this;
                                                  }
                                              }
                                          };
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                Set(() => IsExpanded, ref _isExpanded, value);
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Unlike IsExpanded and Label, this setter raises PropertyChanged on every
                // assignment, even when the value is unchanged.
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Yields nodes in pre-order, each node before its descendants: for A with children B
        /// (which has child C) and D, the order is A, B, C, D. The walk is lazy, so the tree is
        /// read as the caller iterates, and recursion goes as deep as the tree.
        /// </summary>
        public static IEnumerable<NodeViewModel> EnumerateNodes(IEnumerable<NodeViewModel> list)
        {
            foreach (var node in list)
            {
                yield return node;
                foreach (NodeViewModel child in EnumerateNodes(node.Children))
                {
                    yield return child;
                }
            }
        }

        private string _label;
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                Set(() => Label, ref _label, value);
            }
        }
    }
}
