/*
 * Keeps two lists of column nodes, one per chart axis, that mirror the chart's X and Y axis
 * collections in the same order, and lets the user reorder or move columns between axes. Every
 * change goes to the chart's collections, not to the node lists. The chart collections raise
 * change events, and RebuildColumns then rebuilds both node lists from them, reusing existing
 * nodes. Each node's field visibility is watched so that HasVisibleXAxisColumns and
 * HasVisibleYAxisColumns stay current. Failed moves are caught and shown to the user as error
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;


namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public class ChartStyleInspectorViewModel : StyleInspectorBaseViewModel
    {
        /// <summary>
        /// Drag channel names compared with DragMoveParameter2.DragChannel to tell which axis list
        /// a dragged column came from.
        /// </summary>
        const string DRAG_XAXIS = "XAxis";
        const string DRAG_YAXIS = "YAxis";

        /// <summary>
        /// Both node lists stay in the same order as Chart.XAxisColumns and Chart.YAxisColumns; the
        /// move methods depend on this, because they use a node's index here as the index into the
        /// chart collection.
        /// </summary>
        readonly ObservableCollection<ChartColumnNode> _xAxisColumns = new ObservableCollection<ChartColumnNode>();
        readonly ObservableCollection<ChartColumnNode> _yAxisColumns = new ObservableCollection<ChartColumnNode>();
        PopupViewModel _popup = new PopupViewModel();
        public ChartStyleInspectorViewModel([System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")] IAtlasController atlas, IInspectorEditField callback, NewClientQuery query)
            : base(atlas, callback)
        {
            Query = query;
            // A null query, as Sample passes, leaves Chart null and attaches no handlers.
            if (query != null)
            {
                Chart = query.Chart;
                // Weak subscription through CollectionChangedEventManager; any change to either
                // axis list, including the moves made by this class, triggers a full rebuild.
                System.Collections.Specialized.CollectionChangedEventManager.AddHandler(query.Chart.XAxisColumns, delegate { RebuildColumns(); });
                System.Collections.Specialized.CollectionChangedEventManager.AddHandler(query.Chart.YAxisColumns, delegate { RebuildColumns(); });
                RebuildColumns();
            }
        }

        public NewClientQuery Query { get; set; }
        public NewChart Chart { get; set; }
        void RebuildColumns()
        {
            // Detach the visibility handlers first, so that nodes reused below are not subscribed
            // twice when the handlers are attached again.
            foreach (var col in XAxisColumns.Concat(YAxisColumns))
            {
                PropertyChangedEventManager.RemoveHandler(col.Field.StyleProperties, OnFieldVisibilityChanged,
                    GetPropertyName(() => col.Field.StyleProperties.IsVisible));
            }
            var newXCols = Chart.XAxisColumns.Select(col =>
                {
                    // Reuse the node that already holds this field, so its state and commands
                    // survive a rebuild; the search covers the same axis only, so a field moved
                    // from Y to X gets a new node.
                    var node = XAxisColumns.FirstOrDefault(n => n.Field == col);
                    if (node == null)
                    {
                        node = new ChartColumnNode(col, this);
                        node.MoveUp = new CommandAction<ChartColumnNode>(MoveColumnUp, CanMoveColumnUp);
                        node.MoveDown = new CommandAction<ChartColumnNode>(MoveColumnDown, CanMoveColumnDown);
                    }
                    return node;
                }).ToList();
            var newYCols = Chart.YAxisColumns.Select(col =>
            {
                var node = YAxisColumns.FirstOrDefault(n => n.Field == col);
                if (node == null)
                {
                    node = new ChartColumnNode(col, this);
                    node.MoveUp = new CommandAction<ChartColumnNode>(MoveColumnUp, CanMoveColumnUp);
                    node.MoveDown = new CommandAction<ChartColumnNode>(MoveColumnDown, CanMoveColumnDown);
                }
                return node;
            }).ToList();

            // Clearing and refilling raises change notifications on the bound lists, so the view
            // refreshes.
            XAxisColumns.Clear();
            XAxisColumns.AddRange(newXCols);
            YAxisColumns.Clear();
            YAxisColumns.AddRange(newYCols);
            foreach (var col in XAxisColumns.Concat(YAxisColumns))
            {
                PropertyChangedEventManager.AddHandler(col.Field.StyleProperties, OnFieldVisibilityChanged,
                    GetPropertyName(() => col.Field.StyleProperties.IsVisible));
            }
            // Raised here because adding or removing columns can change whether any visible column
            // exists.
            RaisePropertyChanged(() => HasVisibleXAxisColumns);
            RaisePropertyChanged(() => HasVisibleYAxisColumns);
        }
        /// <summary>
        /// Receives only IsVisible changes on a field's StyleProperties, because that property name
        /// is the filter given when subscribing.
        /// </summary>
        void OnFieldVisibilityChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => HasVisibleXAxisColumns);
            RaisePropertyChanged(() => HasVisibleYAxisColumns);
        }

        public ObservableCollection<ChartColumnNode> XAxisColumns
        {
            get { return _xAxisColumns; }

        }
        public ObservableCollection<ChartColumnNode> YAxisColumns
        {
            get { return _yAxisColumns; }
        }
        /// <summary>
        /// True when at least one X-axis field is visible; false for an empty list.
        /// </summary>
        public bool HasVisibleXAxisColumns { get { return XAxisColumns.Any(c => c.Field.StyleProperties.IsVisible); } }

        public bool HasVisibleYAxisColumns { get { return YAxisColumns.Any(c => c.Field.StyleProperties.IsVisible); } }

        /// <summary>
        /// Design-time instance with null query and Chart. The first half of the sample fields,
        /// rounded down, goes to X and the rest to Y, so 5 fields give 2 X and 3 Y columns; these
        /// nodes get no move commands.
        /// </summary>
        public static ChartStyleInspectorViewModel Sample
        {
            get
            {
                List<NewField> fields;
                NewDataSource ds;
                NewField.CreateSamples(out ds, out fields);
                var vm = new ChartStyleInspectorViewModel(null, null, null);
                var xCols = fields.Take(fields.Count / 2);
                var yCols = fields.Skip(fields.Count / 2);
                vm.XAxisColumns.AddRange(xCols.Select(f => new ChartColumnNode(f, vm)));
                vm.YAxisColumns.AddRange(yCols.Select(f => new ChartColumnNode(f, vm)));
                return vm;
            }
        }

        #region Show Options
        public RelayCommand ShowOptionsCommand
        {
            get
            {
                // Each read of the property creates a new command, which shows the chart's style
                // object in the shared popup.
                return new RelayCommand(() =>
                {
                    Popup.Content = Chart.ChartStyle;
                    Popup.IsOpen = true;
                });
            }
        }

        public PopupViewModel Popup
        {
            get { return _popup; }
            set { Set(() => Popup, ref _popup, value); }
        }

        public void OnEdit(ChartColumnNode column)
        {
            EditField(column);
        }

        #endregion

        #region Drag & move
        /// <summary>
        /// Handles drops onto the X-axis list; the drag channel tells which list the column came
        /// from.
        /// </summary>
        public RelayCommand<DragMoveParameter2> DropXAxisCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                                                  {
                                                      try
                                                      {
                                                          switch (move.DragChannel)
                                                          {
                                                              case DRAG_XAXIS:
                                                                  // A reorder within the X axis is done only when both
                                                                  // indexes are non-negative; the resulting collection
                                                                  // change rebuilds the nodes.
                                                                  if (move.From >= 0 && move.To >= 0)
                                                                  {
                                                                      Chart.XAxisColumns.Move(move.From, move.To);
                                                                  }
                                                                  break;
                                                              case DRAG_YAXIS:
                                                                  // From the Y axis, the column is removed at its
                                                                  // source index and appended to the end of the X
                                                                  // axis, ignoring move.To, and then the chart is told
                                                                  // its columns changed.
                                                                  var col = Chart.YAxisColumns[move.From];
                                                                  Chart.YAxisColumns.RemoveAt(move.From);
                                                                  Chart.XAxisColumns.Add(col);
                                                                  Chart.UpdateColumns();
                                                                  break;
                                                          }
                                                      }
                                                      catch (Exception ex)
                                                      {
                                                          // Any failure, such as an index out of range, is
                                                          // shown to the user instead of propagating; a
                                                          // channel other than the two named ones does
                                                          // nothing.
                                                          Atlas.View.ShowErrorMessage("Unexpected error when moving columns", ex);
                                                      }
                                                  });
            }
        }

        /// <summary>
        /// Same as DropXAxisCommand for drops onto the Y-axis list, with the roles of the axes
        /// swapped.
        /// </summary>
        public RelayCommand<DragMoveParameter2> DropYAxisCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                {
                    try
                    {
                        switch (move.DragChannel)
                        {
                            case DRAG_XAXIS:
                                // From the X axis, the column is removed at move.From and appended
                                // to the end of the Y axis.
                                var col = Chart.XAxisColumns[move.From];
                                Chart.XAxisColumns.RemoveAt(move.From);
                                Chart.YAxisColumns.Add(col);
                                Chart.UpdateColumns();
                                break;
                            case DRAG_YAXIS:
                                if (move.From >= 0 && move.To >= 0)
                                {
                                    Chart.YAxisColumns.Move(move.From, move.To);
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Unexpected error when moving columns", ex);
                    }
                });
            }
        }
        #endregion
        #region Overrides of StyleInspectorBaseViewModel

        protected override List<IEditField> GetEditFields()
        {
            // X-axis nodes come first, then Y-axis nodes.
            return XAxisColumns.Concat(YAxisColumns).Cast<IEditField>().ToList();
        }

        #endregion

        #region Column movers

        void MoveColumnUp(ChartColumnNode column)
        {
            try
            {
                // The node's position in its list is used as the chart collection index, which is
                // valid because RebuildColumns keeps both in the same order; a node at index 2
                // moves to index 1.
                if (XAxisColumns.Contains(column))
                {
                    var index = XAxisColumns.IndexOf(column);
                    Chart.XAxisColumns.Move(index, index - 1);
                }
                else if (YAxisColumns.Contains(column))
                {
                    var index = YAxisColumns.IndexOf(column);
                    Chart.YAxisColumns.Move(index, index - 1);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to move column up", ex);
            }
        }

        /// <summary>
        /// Allows "up" only for nodes after the first in their axis; a node in neither list gives
        /// false.
        /// </summary>
        bool CanMoveColumnUp(ChartColumnNode column)
        {
            if (XAxisColumns.Contains(column))
            {
                return XAxisColumns.IndexOf(column) > 0;
            }
            else if (YAxisColumns.Contains(column))
            {
                return YAxisColumns.IndexOf(column) > 0;
            }
            return false;
        }

        void MoveColumnDown(ChartColumnNode column)
        {
            try
            {
                if (XAxisColumns.Contains(column))
                {
                    var index = XAxisColumns.IndexOf(column);
                    Chart.XAxisColumns.Move(index, index + 1);
                }
                else if (YAxisColumns.Contains(column))
                {
                    var index = YAxisColumns.IndexOf(column);
                    Chart.YAxisColumns.Move(index, index + 1);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to move column down", ex);
            }
        }

        /// <summary>
        /// With 3 columns, the node at index 2 is last and gives false; a node in neither list also
        /// gives false.
        /// </summary>
        bool CanMoveColumnDown(ChartColumnNode column)
        {
            if (XAxisColumns.Contains(column))
            {
                return XAxisColumns.IndexOf(column) < XAxisColumns.Count - 1;
            }
            else if (YAxisColumns.Contains(column))
            {
                return YAxisColumns.IndexOf(column) < YAxisColumns.Count - 1;
            }
            return false;
        }

        #endregion
    }
}
