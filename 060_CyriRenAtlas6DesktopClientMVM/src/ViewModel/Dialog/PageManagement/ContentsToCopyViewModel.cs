/*
 * Holds a tree of checkable nodes for a dialog where the user picks what to copy, and returns the
 * top-level node list through a callback when the user applies. The constructor copies the
 * supplied nodes into the collection bound as NodeList. ApplyCommand is enabled only while at
 * least one node anywhere in the tree is checked. When it runs, it passes all top-level nodes,
 * checked or not, to the callback. SampleData builds a fixed example tree for design-time display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement
{
    public class ContentsToCopyViewModel : ViewModelBase
    {
        private readonly ObservableCollection<NodeViewModel> _nodeList = new ObservableCollection<NodeViewModel>();

        /// <summary>
        /// The receiver gets the top-level nodes and must walk their IsChecked states itself to
        /// find what was chosen.
        /// </summary>
        private readonly Action<IList<NodeViewModel>> _onApplyCallback;

        public ContentsToCopyViewModel(IEnumerable<NodeViewModel> nodeViewModels, Action<IList<NodeViewModel>> onApplyCallback)
        {
            _onApplyCallback = onApplyCallback;
            // The sequence is enumerated once, here; a null sequence throws.
            foreach (var nodeViewModel in nodeViewModels)
            {
                _nodeList.Add(nodeViewModel);
            }
        }

        public ObservableCollection<NodeViewModel> NodeList { get { return _nodeList; } }

        public RelayCommand ApplyCommand
        {
            get
            {
                // A new RelayCommand is built on every get, so each read of the property returns a
                // separate instance.
                return new RelayCommand(() =>
                {
                    // ToList hands the callback a copy of the list, so later changes to NodeList
                    // do not alter what it received; the node objects themselves are shared.
                    _onApplyCallback(NodeList.ToList());
                },
                () =>
                {
                    // GetAllDescendents includes the node itself, so a checked top-level node also
                    // enables Apply. Only true counts, not null. In the sample, "Uploads" stays
                    // null but its child "Append query" is true, so Apply is enabled.
                    return NodeList.SelectMany(node => node.GetAllDescendents())
                    .Any(node => node.IsChecked == true);
                });
            }
        }

        public static ContentsToCopyViewModel SampleData
        {
            get
            {
                var nodeViewModels = new List<NodeViewModel>();
                var rootNode = new NodeViewModel { Name = "My Page" };
                nodeViewModels.Add(rootNode);

                var node = new NodeViewModel { Name = "Reports", Parent = rootNode };
                node.Children.Add(new NodeViewModel { Name = "Report query", Parent = node });
                node.Children.Add(new NodeViewModel { Name = "Balance query", Parent = node });
                rootNode.Children.Add(node);
                // Parent and children are wired before this line, so the value cascades to both
                // children and makes rootNode recompute its state. Its only child is now true, so
                // the root becomes true.
                node.IsChecked = true;

                node = new NodeViewModel { Name = "Uploads" };
                // In each initializer IsChecked is assigned before Parent, so no parent
                // recomputation runs and "Uploads" keeps its default null.
                node.Children.Add(new NodeViewModel { Name = "Append query", IsChecked = true, Parent = node });
                node.Children.Add(new NodeViewModel { Name = "Journal query", IsChecked = false, Parent = node });
                nodeViewModels.Add(node);

                node = new NodeViewModel { Name = "Caches" };
                node.Children.Add(new NodeViewModel { Name = "Cache query 1", IsChecked = false, Parent = node });
                node.Children.Add(new NodeViewModel { Name = "Cache query 2", IsChecked = true, Parent = node });
                nodeViewModels.Add(node);

                node = new NodeViewModel { Name = "Parameters" };
                node.Children.Add(new NodeViewModel { Name = "Parameter 1", IsChecked = false, Parent = node });
                node.Children.Add(new NodeViewModel { Name = "Parameter 2", IsChecked = true, Parent = node });
                nodeViewModels.Add(node);

                node = new NodeViewModel { Name = "Batch tasks" };
                node.Children.Add(new NodeViewModel { Name = "Batch task 1", IsChecked = false, Parent = node });
                node.Children.Add(new NodeViewModel { Name = "Batch task 2", IsChecked = true, Parent = node });
                nodeViewModels.Add(node);

                // Forces the root to the mixed state; null is not pushed down, so "Reports" and
                // its children stay checked.
                rootNode.IsChecked = null;

                // The apply callback does nothing for sample data.
                return new ContentsToCopyViewModel(nodeViewModels, rootNode1 => { });
            }
        }
    }
}
