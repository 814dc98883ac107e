/*
 * Mirrors a query's matrix layout (side, top and value columns plus groups) as node collections
 * that a style inspector binds to, and turns drag-drop, up/down and group commands into calls on
 * the query. The view model never rearranges its own node lists directly: each command calls a
 * Query method, which changes the matrix collections, whose change events then run BuildColumns or
 * BuildGroups to rebuild the nodes in the query's new order. Rebuilding reuses the existing node
 * for a field or group, so per-node state such as IsEditing carries over. Each column field's
 * IsVisible changes are watched and re-raised as the three HasVisible properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;

using ReportLayout = CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.ReportLayout;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    /// <summary>
    /// Acts as the callback for its own column and group nodes, which call back into OnEditColumn
    /// and reach Atlas through it.
    /// </summary>
    public class MatrixStyleInspectorViewModel : StyleInspectorBaseViewModel, IReportColumnNodeCallback, IReportGroupNodeCallback
    {
        /// <summary>
        /// Starts with an instance so bindings to Popup never see null before a setter runs.
        /// </summary>
        private PopupViewModel _popup = new PopupViewModel();
        public MatrixStyleInspectorViewModel(IInspectorEditField callback, IAtlasController atlas, NewClientQuery query) : base(atlas, callback)
        {
            Query = query;
            // A null query, as passed by Sample, skips all subscriptions, leaves the node lists
            // empty and leaves Layouts null.
            if (Query != null)
            {
                // The weak event manager keeps these subscriptions from holding this view model
                // alive through the query's collections; any add, remove or move in any of the
                // three column lists rebuilds all column nodes.
                CollectionChangedEventManager.AddHandler(query.Matrix.SideColumns, (a, b) => BuildColumns());
                CollectionChangedEventManager.AddHandler(query.Matrix.TopColumns, (a, b) => BuildColumns());
                CollectionChangedEventManager.AddHandler(query.Matrix.ValueColumns, (a, b) => BuildColumns());
                CollectionChangedEventManager.AddHandler(Matrix.Groups, (a, b) => BuildGroups());
                // Builds the initial node lists once, after subscribing, so later matrix changes
                // are also picked up.
                BuildColumns();
                BuildGroups();
                // The table and crosstab layouts are always offered; the spark table layout is
                // added only when the current state supports it.
                Layouts = new List<ReportLayout>(new[] { ReportLayout.MatrixTable, ReportLayout.MatrixCrosstab });
                if (Atlas.State.IsSparkLineReportSupported)
                    Layouts.Add(ReportLayout.MatrixSparkTable);
            }
        }
        /// <summary>
        /// Kept as one readonly instance that BuildGroups clears and refills, so views bound to
        /// Groups stay bound across rebuilds.
        /// </summary>
        private readonly ObservableCollection<ReportGroupNode> _groups = new ObservableCollection<ReportGroupNode>();
        public ObservableCollection<ReportGroupNode> Groups { get { return _groups; } }
        public List<ReportLayout> Layouts { get; set; }
        private void BuildGroups()
        {
            // Built before Groups is cleared, so the lazy query below can still find the old
            // nodes; ToDictionary throws if two nodes share the same Group.
            var existingGroupsLookup = Groups.ToDictionary(g => g.Group);
            // Deferred query, enumerated by AddRange after the Clear; a group already shown keeps
            // its node, and a new group gets a node with ungroup and move commands wired to this
            // view model.
            var top =
                (from g in Matrix.Groups
                 let r = existingGroupsLookup.TryGetValue(g, out ReportGroupNode node) ? node : null
                 select r == null ? new ReportGroupNode(g, this) {
                     UngroupAction = UngroupColumn,
                     MoveUp = new CommandAction<ReportGroupNode>(MoveGroupUp, CanMoveGroupUp),
                     MoveDown = new CommandAction<ReportGroupNode>(MoveGroupDown, CanMoveGroupDown)
                 } : r);
            Groups.Clear();
            Groups.AddRange(top);
        }

        private void BuildColumns()
        {
            // Detaches from every current field first, so fields that leave the matrix stop
            // raising visibility updates and fields that stay are not subscribed twice when
            // handlers are re-added after the rebuild.
            foreach (var col in SideColumns.Concat(TopColumns).Concat(ValueColumns))
            {
                var fieldStyles = col.Field.StyleProperties;
                // Only changes to the IsVisible property are listened to.
                PropertyChangedEventManager.RemoveHandler(fieldStyles, OnFieldVisibilityChanged, GetPropertyName(() => fieldStyles.IsVisible));
            }
            // ToArray forces each lookup to run now, before SideColumns is cleared below;
            // deferred, the lookup would search an empty list and every node would be replaced.
            // Side nodes are the only ones given a GroupAction.
            var side = Query.Matrix.SideColumns.Select(c =>
            {
                var existing = SideColumns.FirstOrDefault(col => col.Field == c);
                if (existing == null)
                {
                    existing = new ReportColumnNode(this)
                    {
                        Field = c,
                        GroupAction = MoveCopyColumnToGroup,
                        MoveUp = new CommandAction<ReportColumnNode>(MoveUp, CanMoveUp),
                        MoveDown = new CommandAction<ReportColumnNode>(MoveDown, CanMoveDown)
                    };
                }
                return existing;
            }).ToArray();
            // Top nodes get no move commands and no group action, so their MoveUp, MoveDown and
            // group commands cannot execute.
            var top = Query.Matrix.TopColumns.Select(c =>
            {
                var existing = TopColumns.FirstOrDefault(col => col.Field == c);
                if (existing == null)
                    existing = new ReportColumnNode(this) { Field = c };
                return existing;
            }).ToArray();
            // Value nodes can be reordered but not moved or copied to groups.
            var value = Query.Matrix.ValueColumns.Select(c =>
            {
                var existing = ValueColumns.FirstOrDefault(col => col.Field == c);
                if (existing == null)
                {
                    existing = new ReportColumnNode(this)
                    {
                        Field = c,
                        MoveUp = new CommandAction<ReportColumnNode>(MoveUp, CanMoveUp),
                        MoveDown = new CommandAction<ReportColumnNode>(MoveDown, CanMoveDown)
                    };
                }
                return existing;
            }).ToArray();
            // Each list is refilled in the query's order, which keeps a node's index equal to its
            // field's index in the matching matrix list; MoveUp and MoveDown rely on that.
            SideColumns.Clear();
            SideColumns.AddRange(side);
            TopColumns.Clear();
            TopColumns.AddRange(top);
            ValueColumns.Clear();
            ValueColumns.AddRange(value);
            // Subscribes to the fields now present, matching the detach step at the start.
            foreach (var col in SideColumns.Concat(TopColumns).Concat(ValueColumns))
            {
                var fieldStyles = col.Field.StyleProperties;
                PropertyChangedEventManager.AddHandler(fieldStyles, OnFieldVisibilityChanged, GetPropertyName(() => fieldStyles.IsVisible));
            }
            // Raised after every rebuild because a column may have been added or removed without
            // any IsVisible change.
            RaiseColumnVisibilityChanged();
        }

        /// <summary>
        /// Side-column action: isMove true moves the column into the groups, false copies it; the
        /// position passed is the field's index in Matrix.SideColumns.
        /// </summary>
        private void MoveCopyColumnToGroup(ReportColumnNode column, bool isMove)
        {
            try
            {
                var i = GetSideColumnIndex(column);
                if(isMove)
                    Query.MoveReportColumnToGroup(i);
                else
                    Query.CopyReportColumnToGroup(i);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to move/copy column to groups", ex);
            }
        }
        /// <summary>
        /// Moves the group back into the columns, addressed by its position in Matrix.Groups.
        /// </summary>
        private void UngroupColumn(ReportGroupNode group)
        {
            try
            {
                Query.MoveReportGroupToColumns(GetGroupIndex(group));
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to ungroup column", ex);
            }
        }
        private void OnFieldVisibilityChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaiseColumnVisibilityChanged();
        }

        /// <summary>
        /// All three are raised because the handler does not tell which area the changed field
        /// belongs to.
        /// </summary>
        private void RaiseColumnVisibilityChanged()
        {
            RaisePropertyChanged(() => HasVisibleSideColumns);
            RaisePropertyChanged(() => HasVisibleTopColumns);
            RaisePropertyChanged(() => HasVisibleValueColumns);
        }

        /// <summary>
        /// False when there are no side columns or none of them is visible.
        /// </summary>
        public bool HasVisibleSideColumns
        {
            get { return SideColumns.Any(c => c.Field.StyleProperties.IsVisible); }
        }
        public bool HasVisibleTopColumns
        {
            get { return TopColumns.Any(c => c.Field.StyleProperties.IsVisible); }
        }
        public bool HasVisibleValueColumns
        {
            get { return ValueColumns.Any(c => c.Field.StyleProperties.IsVisible); }
        }

        private readonly ObservableCollection<ReportColumnNode> _valueColumns = new ObservableCollection<ReportColumnNode>();
        private readonly ObservableCollection<ReportColumnNode> _topColumns = new ObservableCollection<ReportColumnNode>();
        private readonly ObservableCollection<ReportColumnNode> _sideColumns = new ObservableCollection<ReportColumnNode>();
        public ObservableCollection<ReportColumnNode> ValueColumns { get { return _valueColumns; } }
        public ObservableCollection<ReportColumnNode> TopColumns { get { return _topColumns; } }
        public ObservableCollection<ReportColumnNode> SideColumns { get { return _sideColumns; } }

        public NewClientQuery Query { get; set; }

        /// <summary>
        /// Design-time instance: null arguments make the constructor skip subscriptions, and the
        /// lists are filled directly from sample fields, the first going to top, the rest to side
        /// and the numeric ones to value.
        /// </summary>
        public static MatrixStyleInspectorViewModel Sample
        {
            get
            {
                var vm = new MatrixStyleInspectorViewModel(null, null, null);
                NewDataSource dataSource;
                List<NewField> allFields;
                NewField.CreateSamples(out dataSource, out allFields);
                vm.SideColumns.AddRange(allFields.Skip(1).Select(f => new ReportColumnNode(vm) {Field = f}));
                vm.ValueColumns.AddRange(allFields.Where(f => f.IsNumeric).Select(f => new ReportColumnNode(vm) { Field = f }));
                vm.TopColumns.AddRange(allFields.Take(1).Select(f => new ReportColumnNode(vm) { Field = f }));
                // Marks the first side column as hidden but previously visible, so the design view
                // shows that state.
                vm.SideColumns[0].Field.StyleProperties.WasVisible = true;
                vm.SideColumns[0].Field.StyleProperties.IsVisible = false;
                return vm;
            }
        }

        public NewMatrix Matrix { get { return Query.Matrix; } }

        /// <summary>
        /// Returns a fresh command on each get. DragChannel names the area the item came from and
        /// From is its index there; To is only used when reordering within the side area.
        /// </summary>
        public RelayCommand<DragMoveParameter2> DropInSideCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                                                                    {
                                                                        try
                                                                        {
                                                                            int from = move.From;
                                                                            int to = move.To;
                                                                            switch (move.DragChannel)
                                                                            {

                                                                                // Same-area drop: reorders side columns from From to
                                                                                // To.
                                                                                case DRAG_SIDE:
                                                                                    Query.MoveMatrixSideColumns(from, to);
                                                                                    break;
                                                                                case DRAG_TOP:
                                                                                    Query.MoveMatrixTopToSideColumn(from);
                                                                                    break;
                                                                                case DRAG_VALUE:
                                                                                    Query.MoveMatrixValueToSideColumn(from);
                                                                                    break;
                                                                                // A group dropped here is ungrouped back into the
                                                                                // columns.
                                                                                case DRAG_GROUP:
                                                                                    Query.MoveReportGroupToColumns(move.From);
                                                                                    break;
                                                                                default:
                                                                                    // Unknown channels throw, and the catch below
                                                                                    // reports that as an error message.
                                                                                    throw new Exception("Unsupported drop operation: " + move.DragChannel);
                                                                            }


                                                                        }
                                                                        catch (Exception e)
                                                                        {
                                                                            Atlas.View.ShowErrorMessage("Unexpected error when moving matrix columns", e);
                                                                        }
                                                                    });
            }
        }

        /// <summary>
        /// Drops here use only From; reordering within the top area is not handled.
        /// </summary>
        public RelayCommand<DragMoveParameter2> DropInTopCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                                        {
                                            try
                                            {
                                                int from = move.From;
                                                switch (move.DragChannel)
                                                {
                                                    case DRAG_SIDE:
                                                        Query.MoveMatrixSideToTopColumn(from);
                                                        // Jumps to the empty DRAG_TOP case, which only
                                                        // breaks out of the switch.
                                                        goto case DRAG_TOP;
                                                    case DRAG_VALUE:
                                                        Query.MoveMatrixValueToTopColumn(from);
                                                        goto case DRAG_TOP;
                                                    // A top column dropped back on the top area does
                                                    // nothing.
                                                    case DRAG_TOP:
                                                        break;
                                                    default:
                                                        throw new Exception("Unsupported drop operation: " + move.DragChannel);


                                                }


                                            }
                                            catch (Exception e)
                                            {
                                                Atlas.View.ShowErrorMessage("Unexpected error when moving matrix columns", e);
                                            }
                                        });
            }
        }

        /// <summary>
        /// Moves side or top columns into the values, or reorders within the values using From and
        /// To.
        /// </summary>
        public RelayCommand<DragMoveParameter2> DropInValueCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                {
                    try
                    {
                        int from = move.From;
                        switch (move.DragChannel)
                        {
                            case DRAG_SIDE:
                                Query.MoveMatrixSideToValueColumn(from);
                                break;
                            case DRAG_TOP:
                                Query.MoveMatrixTopToValueColumn(from);
                                break;
                            case DRAG_VALUE:
                                Query.MoveMatrixValueColumns(from, move.To);
                                break;
                            default:
                                throw new Exception("Unsupported drop operation: " + move.DragChannel);

                        }
                    }
                    catch (Exception e)
                    {
                        Atlas.View.ShowErrorMessage("Unexpected error when moving matrix columns", e);
                    }
                });
            }
        }
        /// <summary>
        /// Channels other than group and side fall through the switch with no action and no error.
        /// </summary>
        public RelayCommand<DragMoveParameter2> MoveToGroupCommand  
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>(move =>
                                        {
                                            try
                                            {
                                                switch (move.DragChannel)
                                                {
                                                    case DRAG_GROUP:
                                                        // Reorders groups from From to To.
                                                        Query.MoveReportGroups(move.From, move.To);
                                                        break;
                                                    case DRAG_SIDE:
                                                        // A side column dropped on the groups is moved, not
                                                        // copied.
                                                        Query.MoveReportColumnToGroup(move.From);
                                                        break;

                                                }


                                            }
                                            catch (Exception e)
                                            {
                                                Atlas.View.ShowErrorMessage("Unexpected error when moving group columns", e);
                                            }
                                        });
            }
        }
        /// <summary>
        /// These strings must equal the DragChannel values set by the view for each drop area.
        /// </summary>
        private const string DRAG_SIDE = "Side";
        private const string DRAG_GROUP = "Group";
        private const string DRAG_TOP = "Top";
        private const string DRAG_VALUE = "Value";

        public PopupViewModel Popup
        {
            get { return _popup; }
            set { Set(() => Popup, ref _popup, value); }
        }

        /// <summary>
        /// Edit failures are caught and shown here instead of reaching the node's command.
        /// </summary>
        public void OnEditColumn(ReportColumnNode column)
        {
            try
            {
                EditField(column);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to edit column", ex);
            }
        }

        /// <summary>
        /// Side is checked before value; a node in neither list, such as a top node, does nothing.
        /// For a side column at index 2 this calls MoveMatrixSideColumns(2, 1), and the resulting
        /// collection change rebuilds the nodes.
        /// </summary>
        private void MoveUp(ReportColumnNode column)
        {
            try
            {
                if (SideColumns.Contains(column))
                {
                    var index = SideColumns.IndexOf(column);
                    Query.MoveMatrixSideColumns(index, index - 1);
                }
                else if (ValueColumns.Contains(column))
                {
                    var index = ValueColumns.IndexOf(column);
                    Query.MoveMatrixValueColumns(index, index - 1);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to move column up", ex);
            }
        }
        /// <summary>
        /// False for the first node of its area, for top nodes and for nodes in no list.
        /// </summary>
        private bool CanMoveUp(ReportColumnNode column)
        {
            if (SideColumns.Contains(column))
                return SideColumns.IndexOf(column) > 0;
            else if (ValueColumns.Contains(column))
                return ValueColumns.IndexOf(column) > 0;
            return false;
        }
        /// <summary>
        /// For a value column at index 0 this calls MoveMatrixValueColumns(0, 1).
        /// </summary>
        private void MoveDown(ReportColumnNode column)
        {
            try
            {
                if (SideColumns.Contains(column))
                {
                    var index = SideColumns.IndexOf(column);
                    Query.MoveMatrixSideColumns(index, index + 1); 
                }
                else if (ValueColumns.Contains(column))
                {
                    var index = ValueColumns.IndexOf(column);
                    Query.MoveMatrixValueColumns(index, index + 1);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to move column down", ex);
            }

        }
        /// <summary>
        /// With three side columns, index 2 gives 2 &lt; 2, false, so the last node cannot move
        /// down.
        /// </summary>
        private bool CanMoveDown(ReportColumnNode column)
        {
                if (SideColumns.Contains(column))
                    return SideColumns.IndexOf(column) < SideColumns.Count - 1;
                else if (ValueColumns.Contains(column))
                    return ValueColumns.IndexOf(column) < ValueColumns.Count - 1;
            return false;
        }


        /// <summary>
        /// The index comes from Matrix.Groups, not from the Groups node list.
        /// </summary>
        private void MoveGroupUp(ReportGroupNode column)
        {
            try
            {
                var index = GetGroupIndex(column);
                Query.MoveReportGroups(index, index - 1);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to move group up", ex);
            }

        }
        /// <summary>
        /// The first group cannot move up.
        /// </summary>
        private bool CanMoveGroupUp(ReportGroupNode column)
        {
            return GetGroupIndex(column) > 0;
        }
        private void MoveGroupDown(ReportGroupNode column)
        {
            try
            {
                var index = GetGroupIndex(column);
                Query.MoveReportGroups(index, index + 1);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to move group down", ex);
            }

        }
        /// <summary>
        /// True only while the group is not last in Matrix.Groups.
        /// </summary>
        private bool CanMoveGroupDown(ReportGroupNode column)
        {
            return GetGroupIndex(column) < Matrix.Groups.Count - 1;
        }

        /// <summary>
        /// Looks up the group object itself in the matrix, so the result follows the query's order.
        /// </summary>
        private int GetGroupIndex(ReportGroupNode group)
        {
            return Matrix.Groups.IndexOf(group.Group);
        }
        /// <summary>
        /// Finds the node's field among the matrix side columns rather than the node in
        /// SideColumns.
        /// </summary>
        private int GetSideColumnIndex(ReportColumnNode column)
        {
            return Matrix.SideColumns.IndexOf(column.Field);
        }
        /// <summary>
        /// Edit fields come in side, top, value order; group nodes are not part of this list.
        /// </summary>
        protected override List<IEditField> GetEditFields()
        {
            return SideColumns.Concat(TopColumns).Concat(ValueColumns).Cast<IEditField>().ToList();
        }

        /// <summary>
        /// Unlike OnEditColumn, errors from EditField are not caught here and reach the caller.
        /// </summary>
        public void OnEditGroup(ReportGroupNode reportGroup)
        {
            EditField(reportGroup);
        }
    }

    /// <summary>
    /// Wraps one output field for one matrix area; which of GroupAction, MoveUp and MoveDown the
    /// owner sets decides which of its commands can execute.
    /// </summary>
    public class ReportColumnNode : ViewModelBase, IEditOutputField
    {
        public IReportColumnNodeCallback Callback { get; set; }

        public ReportColumnNode(IReportColumnNodeCallback callback)
        {
            Callback = callback;

        }
        public IOutputField Field { get; set; }

        /// <summary>
        /// A new command on each get, sending this node to the callback's OnEditColumn.
        /// </summary>
        public RelayCommand EditPropertiesCommand
        {
            get
            {
                return new RelayCommand(()=>Callback.OnEditColumn(this));
            }
        }
        private bool _isEditing;
        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        /// <summary>
        /// Asks for a location; a null or empty result leaves LookupReturnLocation unchanged, and
        /// errors are shown through the callback's Atlas.
        /// </summary>
        public RelayCommand PickLookupReturnCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            var pick = Callback.Atlas.Core.PickRange("Pick lookup return location");
                            if (!string.IsNullOrEmpty(pick))
                                Field.StyleProperties.LookupReturnLocation = pick;
                        }
                        catch (Exception ex)
                        {
                            Callback.Atlas.ShowErrorMessage("Failed to pick lookup return location",ex);
                        }
                    });
            }
        }
        public RelayCommand MoveToGroupCommand
        {
            get
            {
                // Enabled only when a GroupAction is set, which happens only for side nodes.
                return new RelayCommand(() => GroupAction(this, true),()=>GroupAction != null);
            }
        }
        public RelayCommand CopyToGroupCommand
        {
            get
            {
                // Same action as MoveToGroupCommand, with false meaning copy.
                return new RelayCommand(() => GroupAction(this, false), () => GroupAction != null);
            }
        }

        public Action<ReportColumnNode, bool> GroupAction { get; set; }

        public RelayCommand MoveUpCommand
        {
            // CanExecute is false when no MoveUp action is set, as for top nodes, and otherwise
            // asks the action for this node.
            get { return new RelayCommand(() => MoveUp.Execute(this), () => MoveUp != null && MoveUp.CanExecute(this)); }
        }
        public RelayCommand MoveDownCommand
        {
            get { return new RelayCommand(() => MoveDown.Execute(this), () => MoveDown != null && MoveDown.CanExecute(this)); }
        }
        public CommandAction<ReportColumnNode> MoveUp { get; set;}
        public CommandAction<ReportColumnNode> MoveDown { get; set; }
        /// <summary>
        /// Gives the label and editing flag, for example "Amount (False)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Field.DisplayLabel, IsEditing);
        }
    }

}
