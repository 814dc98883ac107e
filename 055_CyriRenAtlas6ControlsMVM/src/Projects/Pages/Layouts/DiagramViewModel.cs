/*
 * Holds a diagram page as a graph of nodes, each carrying one content item, and converts between
 * that graph and the stored Canvas model. Load adds a node view model for each stored node with
 * its size, position and content, and BuildDiagram turns each node back into a DiagramNode with
 * its location as an AtlasPoint. A handler on the graph's InternalItems, attached in the
 * constructor, links added nodes to this view model and unlinks removed ones and cleans up their
 * queries. New nodes from CreateContainer or the drop command start at a fixed point, and
 * InsertNode shifts them until they don't sit exactly on an existing node.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts
{
    public class DiagramViewModel : LayoutViewModelBase
    {
        private Point _position;
        /// <summary>
        /// This is the start location for every node made by CreateNode, and InsertNode offsets it
        /// when a node already sits there.
        /// </summary>
        private readonly Point DEFAULT_START_POSITION = new Point(32, 32);
        /// <summary>
        /// Zoom starts at 1; Zoom and Position are view state with change notification and are not
        /// read by BuildDiagram.
        /// </summary>
        private double _zoom = 1;

        public DiagramViewModel(PageViewModel page)
        {
            this.LinkLogicalParent(page);
            // The graph is created before the handler is attached to its InternalItems, so Graph
            // is set once the constructor returns.
            Graph = new ObservableGraphSourceBase<DiagramNodeViewModel, LinkViewModelBase<DiagramNodeViewModel>>();
            Graph.InternalItems.CollectionChanged += (sender, args) =>
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        var items = args.NewItems.OfType<DiagramNodeViewModel>();
                        foreach (var item in items)
                        {
                            item.LinkLogicalParent(this);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // ToArray snapshots the removed nodes, which are then unlinked from this
                        // parent and passed to CleanupQueries.
                        var removedItems = args.OldItems.OfType<DiagramNodeViewModel>().ToArray();
                        foreach (var item in removedItems)
                        {
                            item.UnlinkLogicalParent();
                        }
                        CleanupQueries(removedItems);
                        break;
                    // These actions do no linking or cleanup, and an unknown action throws.
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Move:
                    case NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        public override void Load(LayoutBase layout)
        {
            var diagram = layout as Canvas;
            // The method returns without changes if the layout isn't a Canvas or has no node list.
            if (diagram?.DiagramNodes == null)
            {
                return;
            }
            foreach (var item in diagram.DiagramNodes)
            {
                // A stored node without a position gets a default AtlasPoint, so its Point can
                // still be built.
                var position = item.Position ?? new AtlasPoint();

                var diagramDialog = new DiagramNodeViewModel(this)
                {
                    Height = item.Height,
                    Width = item.Width,
                    Location = new Point(position.X, position.Y),
                    DisplayedContent = ContentModelToViewModel(item.Content)
                };
                // Loaded nodes are added straight to the graph and keep their stored location,
                // because the overlap shift in InsertNode is not applied here.
                Graph.AddNode(diagramDialog);
            }
        }

        public ObservableGraphSourceBase<DiagramNodeViewModel, LinkViewModelBase<DiagramNodeViewModel>> Graph { get; private set; }

        private IList<DiagramNode> GetDiagramNodes()
        {
            // Every node in InternalItems is saved in order with its location, height, width and
            // content, and links between nodes aren't part of the output.
            return Graph.InternalItems.Select(item => new DiagramNode
            {
                Position = new AtlasPoint
                {
                    X = item.Location.X,
                    Y = item.Location.Y
                },
                Height = item.Height,
                Width = item.Width,
                Content = ContentViewModelToModel(item),
            }).ToList();
        }

        internal override void CleanupQueries()
        {
            CleanupQueries(Graph.InternalItems);
        }

        public override IEnumerable<IContentContainer> GetContents()
        {
            return Graph.InternalItems;
        }

        public override IContentContainer CreateContainer()
        {
            // Unlike the dashboard, this always makes and inserts a new node rather than reusing
            // an empty one.
            var newNode = CreateNode();
            InsertNode(newNode);
            return newNode;
        }

        private void InsertNode(DiagramNodeViewModel node)
        {
            // Positions are captured once before the loop, and a match needs both coordinates to
            // be exactly equal. For example, with nodes at (32, 32) and (42, 52), a new node at
            // (32, 32) moves to (42, 52), then to (52, 72), where the loop stops.
            var nodePositions = Graph.InternalItems.Select(i => i.Location).ToList();
            var overlaps = false;
            do
            {
                overlaps = false;
                var x = node.Location.X;
                var y = node.Location.Y;

                if (nodePositions.Any(p => p.X.Equals(x) && p.Y.Equals(y)))
                {
                    overlaps = true;

                    x = x + 10;
                    y = y + 20;
                }

                // The location is written back on each pass, so the next iteration tests the
                // shifted point.
                node.Location = new Point(x, y);
            } while (overlaps);
            Graph.AddNode(node);
        }

        private DiagramNodeViewModel CreateNode()
        {
            return new DiagramNodeViewModel(this)
            {
                Width = -1,
                Height = -1,
                Location = DEFAULT_START_POSITION
            };
        }

        public override LayoutBase BuildModel()
        {
            return BuildDiagram();
        }

        public double Zoom
        {
            get { return _zoom; }
            set
            {
                Set(() => Zoom, ref _zoom, value);
            }
        }

        public Point Position
        {
            get { return _position; }
            set
            {
                Set(() => Position, ref _position, value);
            }
        }

        public Canvas BuildDiagram()
        {
            var diagram = new Canvas
            {
                DiagramNodes = GetDiagramNodes(),
            };
            return diagram;
        }

        public RelayCommand<Point> DropCommand
        {
            get
            {
                // A new command is built on each get, and the node is inserted only if
                // DropContainer accepts it. InsertNode first picks a free start location, after
                // which the node is moved to the drop point.
                return new RelayCommand<Point>(point =>
                {
                    var newNode = CreateNode();
                    if (!DropContainer(newNode))
                    {
                        return;
                    }
                    InsertNode(newNode);
                    newNode.Location = point;
                });
            }
        }

        public RelayCommand<IList<DiagramNodeViewModel>> EndDragCommand
        {
            get
            {
                // Each dragged node's location, width and height are read and assigned back to
                // that same node.
                return new RelayCommand<IList<DiagramNodeViewModel>>(items =>
                {
                    foreach (var item in items)
                    {
                        var location = item.Location;
                        var width = item.Width;
                        var height = item.Height;

                        item.Location = location;
                        item.Width = width;
                        item.Height = height;
                    }
                });
            }
        }

        public RelayCommand<IList<DiagramNodeViewModel>> BeginDragCommand
        {
            get
            {
                return new RelayCommand<IList<DiagramNodeViewModel>>(items =>
                {
                });
            }
        }
    }
}
