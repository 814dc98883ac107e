/*
 * Presents a report query's output columns and groups as two lists of editable nodes and turns
 * user actions on them into calls on the query. Each list mirrors a collection on the report. A
 * change there rebuilds the matching node list, reusing existing nodes so their edit state
 * survives. Move, ungroup, group and drag-drop actions find the item's position in the report and
 * call the query, then rely on that rebuild to refresh the view. Failures are shown as error
 * messages instead of being thrown.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public class ReportStyleInspectorViewModel : StyleInspectorBaseViewModel, IReportColumnNodeCallback, IReportGroupNodeCallback
    {
        /// <summary>
        /// These node lists are shown in the view. They stay null when the query or its report is
        /// null, until they are assigned directly, as the sample builder does.
        /// </summary>
        private ObservableCollection<ReportColumnNode> _outputColumns;

        private ObservableCollection<ReportGroupNode> _groups;

        private PopupViewModel _popup = new PopupViewModel();

        /// <summary>
        /// Drag channel names tell the drop commands whether the dragged item came from the output
        /// list or from the group list.
        /// </summary>
        private const string DRAG_OUTPUT = "Output";
        private const string DRAG_GROUP = "Group";

        public ReportStyleInspectorViewModel(IAtlasController atlas, IInspectorEditField callback, NewClientQuery query) : base(atlas, callback)
        {
            Query = query;
            // With no query or no report, no lists are built and no handlers are attached; only
            // the popup close action is set.
            if (query != null && query.Report != null)
            {
                Report = query.Report;

                OutputColumns = new ObservableCollection<ReportColumnNode>();
                Groups = new ObservableCollection<ReportGroupNode>();

                // The weak event manager keeps the report's collections from holding this view
                // model alive. Every change, whatever its kind, rebuilds the whole node list.
                CollectionChangedEventManager.AddHandler(Report.OutputColumns, (a, b) => 
                {
                    BuildOutputColumns();
                });
                // An initial build is needed because the handler only fires on later changes.
                BuildOutputColumns();

                CollectionChangedEventManager.AddHandler(Report.Groups, (a, b) => 
                {
                    BuildGroups();
                });
                BuildGroups();
            }

            Popup.CloseAction = () =>
            {
                // Exit edit mode when popup window is closed.
                foreach (var item in GetEditFields())
                {
                    item.IsEditing = false;
                }
            };
        }
        public NewClientQuery Query { get; set; }

        /// <summary>
        /// Each access returns a fresh builder, so a chain such as Sample.NoGroups.Inspector always
        /// starts with grouping turned on.
        /// </summary>
        public static SampleBuilder Sample => new SampleBuilder();

        public class SampleBuilder
        {
            /// <summary>
            /// Turns grouping off and returns the same builder so the chain can continue.
            /// </summary>
            public SampleBuilder NoGroups
            {
                get
                {
                    _hasGrouping = false;
                    return this;
                }
            }

            /// <summary>
            /// Builds design-time data: a view model with no query whose lists are filled straight
            /// from sample fields. The collection handlers are never attached, and group nodes get
            /// no ungroup or move delegates, so their commands report that they cannot run.
            /// </summary>
            public ReportStyleInspectorViewModel Inspector
            {
                get
                {
                    var vm = new ReportStyleInspectorViewModel(null, null, null);

                    List<NewField> sampleFields;
                    NewDataSource sampleDataSource;
                    NewField.CreateSamples(out sampleDataSource, out sampleFields);

                    if (_hasGrouping)
                    {
                        vm.OutputColumns = new ObservableCollection<ReportColumnNode>
                        (
                            sampleFields.Select(f => new ReportColumnNode(vm) { Field = f })
                        );
                        // The first three sample fields also appear as groups, each one wrapped in
                        // a new report group.
                        vm.Groups = new ObservableCollection<ReportGroupNode>
                        (
                            sampleFields
                                .Take(3)
                                .Select(f => new NewReportGroup() { Column = f })
                                .Select(g => new ReportGroupNode(g, vm))
                        );
                    }
                    else
                    {
                        vm.OutputColumns = new ObservableCollection<ReportColumnNode>
                        (
                            sampleFields.Select(f => new ReportColumnNode(vm) { Field = f })
                        );
                        vm.Groups = new ObservableCollection<ReportGroupNode>();
                    }

                    // Marks the first column, and below that the first group, as hidden though
                    // once visible, so the view can show that state. This needs at least one
                    // sample field.
                    vm.OutputColumns[0].Field.StyleProperties.WasVisible = true;
                    vm.OutputColumns[0].Field.StyleProperties.IsVisible = false;

                    if (_hasGrouping)
                    {
                        vm.Groups[0].Field.StyleProperties.WasVisible = true;
                        vm.Groups[0].Field.StyleProperties.IsVisible = false;
                    }

                    return vm;
                }
            }

            /// <summary>
            /// Defaults to true; only NoGroups clears it.
            /// </summary>
            private bool _hasGrouping = true;
        }

        /// <summary>
        /// Rebuilds Groups in report order. Nodes are looked up by their report group object, so an
        /// existing node is reused with its IsEditing state and delegates. Only groups new to the
        /// report get a fresh node wired to the ungroup and move actions, and nodes for removed
        /// groups are dropped. ToDictionary throws if two nodes share one group object. The lazy
        /// Select runs inside the new collection's constructor, before Groups is replaced.
        /// </summary>
        private void BuildGroups()
        {
            var lookup = Groups.ToDictionary(g => g.Group);
            var groups = Report.Groups.Select
            (
                g =>
                {
                    ReportGroupNode group;
                    {
                        lookup.TryGetValue(g, out group);
                    }

                    if (group == null)
                    {
                        group = new ReportGroupNode(g, this)
                        {
                            UngroupAction = UngroupColumn,
                            MoveUp = new CommandAction<ReportGroupNode>(MoveGroupUp, CanMoveGroupUp),
                            MoveDown = new CommandAction<ReportGroupNode>(MoveGroupDown, CanMoveGroupDown)
                        };
                    }
                    return group;
                }
            );

            Groups = new ObservableCollection<ReportGroupNode>(groups);
        }

        /// <summary>
        /// Uses the group's current index in the report; the report's collection change that
        /// follows rebuilds the lists.
        /// </summary>
        private void UngroupColumn(ReportGroupNode group)
        {
            try
            {
                Query.MoveReportGroupToColumns(GetGroupIndex(group));
            }
            catch (Exception exp)
            {
                Atlas.ShowErrorMessage("Failed to ungroup column", exp);
            }
        }

        /// <summary>
        /// Uses the same reuse scheme as BuildGroups, keyed by the output field. Existing nodes
        /// keep their state, new fields get nodes wired to the group and move actions, and nodes
        /// for removed fields are dropped.
        /// </summary>
        private void BuildOutputColumns()
        {
            var lookup = OutputColumns.ToDictionary(item => item.Field);
            var output = Report.OutputColumns.Select
            (
                c =>
                {
                    ReportColumnNode column;
                    {
                        lookup.TryGetValue(c, out column);
                    }
                           
                    if (column == null)
                    {
                        column = new ReportColumnNode(this)
                        {
                            Field = c,
                            GroupAction = MoveCopyColumnToGroup,
                            MoveUp = new CommandAction<ReportColumnNode>(MoveColumnUp, CanMoveColumnUp),
                            MoveDown = new CommandAction<ReportColumnNode>(MoveColumnDown, CanMoveColumnDown)
                        };
                    }
                    return column;
                }
            );

            OutputColumns = new ObservableCollection<ReportColumnNode>(output);
        }

        /// <summary>
        /// isMove chooses between the query's move call and its copy call. Both take the column's
        /// index in the report's output columns.
        /// </summary>
        private void MoveCopyColumnToGroup(ReportColumnNode column, bool isMove)
        {
            try
            {
                var index = GetColumnIndex(column);
                if (isMove)
                {
                    Query.MoveReportColumnToGroup(index);
                }
                else
                {
                    Query.CopyReportColumnToGroup(index);
                }
            }
            catch (Exception exp)
            {
                Atlas.ShowErrorMessage("Failed to move/copy column to groups", exp);
            }
        }

        public PopupViewModel Popup
        {
            get { return _popup; }
            set { Set(() => Popup, ref _popup, value); }
        }

        public NewReport Report { set; get; }

        public ObservableCollection<ReportColumnNode> OutputColumns
        {
            get { return _outputColumns; }
            set {
                Set(() => OutputColumns, ref _outputColumns, value); }
        }

        public ObservableCollection<ReportGroupNode> Groups
        {
            get { return _groups; }
            set { Set(() => Groups, ref _groups, value); }
        }

        /// <summary>
        /// Returns a new two-item array on every read.
        /// </summary>
        public ReportLayout[] Layouts
        {
            get
            {
                return new[]
                {
                    ReportLayout.Table,
                    ReportLayout.PivotTable
                };
            }
        }

        #region Report column

        /// <summary>
        /// Column nodes call this through the callback interface. Errors from opening the editor
        /// are reported, not thrown.
        /// </summary>
        public void OnEditColumn(ReportColumnNode column)
        {
            try
            {
                Edit(column);
            }
            catch (Exception exp)
            {
                Atlas.ShowErrorMessage("Failed to edit column", exp);
            }
        }

        void Edit(IEditField editField)
        {
            EditField(editField);
        }

        /// <summary>
        /// Moves the column one place toward the start, for example from index 2 to index 1. The
        /// rebuild that follows reorders OutputColumns.
        /// </summary>
        void MoveColumnUp(ReportColumnNode column)
        {
            try
            {
                var index = GetColumnIndex(column);
                Query.MoveReportColumns(index, index - 1);
            }
            catch (Exception exp)
            {
                Atlas.ShowErrorMessage("Failed to move column up", exp);
            }
        }

        /// <summary>
        /// Returns false for the first column (index 0) and for a node whose field is no longer in
        /// the report (index -1), which disables the node's up command.
        /// </summary>
        bool CanMoveColumnUp(ReportColumnNode column)
        {
            return GetColumnIndex(column) > 0;
        }

        void MoveColumnDown(ReportColumnNode column)
        {
            try
            {
                var index = GetColumnIndex(column);
                Query.MoveReportColumns(index, index + 1);
            }
            catch (Exception exp)
            {
                Atlas.ShowErrorMessage("Failed to move column down", exp);
            }
        }

        /// <summary>
        /// Compares against the report's column count. With 4 columns, index 3 gives 3 &lt; 3,
        /// which is false, so the last column cannot move down.
        /// </summary>
        bool CanMoveColumnDown(ReportColumnNode column)
        {
            return GetColumnIndex(column) < Report.OutputColumns.Count - 1;
        }

        #endregion

        #region Group

        /// <summary>
        /// Works the same way as the column moves, applied to the report's groups.
        /// </summary>
        void MoveGroupUp(ReportGroupNode column)
       {
            try
            {
                var index = GetGroupIndex(column);
                Query.MoveReportGroups(index, index - 1);
            }
            catch (Exception exp)
            {
                Atlas.ShowErrorMessage("Failed to move group up", exp);
            }
        }

        bool CanMoveGroupUp(ReportGroupNode column)
        {
            return GetGroupIndex(column) > 0;
        }

        void MoveGroupDown(ReportGroupNode column)
        {
            try
            {
                var index = GetGroupIndex(column);
                Query.MoveReportGroups(index, index + 1);
            }
            catch (Exception exp)
            {
                Atlas.ShowErrorMessage("Failed to move group down", exp);
            }
        }

        bool CanMoveGroupDown(ReportGroupNode column)
        {
            // With 3 groups, only indices 0 and 1 can move down.
            return GetGroupIndex(column) < Report.Groups.Count - 1;
        }

        #endregion

        #region Inspector

        /// <summary>
        /// Groups come first, then output columns; the cast lets both node types join one list.
        /// </summary>
        protected override List<IEditField> GetEditFields()
        {
            return Groups.Cast<IEditField>().Concat(OutputColumns).ToList();
        }

        #endregion

        #region Callback
        /// <summary>
        /// Unlike OnEditColumn, this does not catch errors.
        /// </summary>
        public void OnEditGroup(ReportGroupNode group)
        {
            Edit(group);
        }
        #endregion

        #region Drag Drop
        /// <summary>
        /// Drop target for the group list. move.From and move.To are positions in the displayed
        /// lists. Each is resolved to a node and then to that node's index in the report, and the
        /// two agree while the lists mirror the report. A drop from the output list moves that
        /// column into the groups and ignores move.To. Unknown channels do nothing.
        /// </summary>
        public RelayCommand<DragMoveParameter2> MoveToGroupCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>
                (
                    move =>
                    {
                        try
                        {
                            switch (move.DragChannel)
                            {
                                case DRAG_GROUP:
                                    {
                                        var from = GetGroupIndex(Groups[move.From]);
                                        var to = GetGroupIndex(Groups[move.To]);
                                        Query.MoveReportGroups(from, to);
                                    }
                                    break;

                                case DRAG_OUTPUT:
                                    {
                                        MoveCopyColumnToGroup(OutputColumns[move.From], true);
                                    }
                                    break;
                            }
                        }
                        catch (Exception exp)
                        {
                            Atlas.View.ShowErrorMessage("Unexpected error when moving group columns", exp);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Drop target for the output list. It reorders columns dragged within the list, or
        /// ungroups a group dragged in from the group list, in which case move.To is not used.
        /// </summary>
        public RelayCommand<DragMoveParameter2> MoveToOutputCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter2>
                (
                    move =>
                    {
                        try
                        {
                            switch (move.DragChannel)
                            {
                                case DRAG_OUTPUT:
                                    {
                                        var from = GetColumnIndex(OutputColumns[move.From]);
                                        var to = GetColumnIndex(OutputColumns[move.To]);
                                        Query.MoveReportColumns(from, to);
                                    }
                                    break;

                                case DRAG_GROUP:
                                    {
                                        var from = GetGroupIndex(Groups[move.From]);
                                        Query.MoveReportGroupToColumns(from);
                                    }
                                    break;
                            }
                        }
                        catch (Exception exp)
                        {
                            Atlas.View.ShowErrorMessage("Unexpected error when moving report columns", exp);
                        }
                    }
                );
            }
        }
        #endregion

        /// <summary>
        /// Returns the position of the node's group in the report reached through Query, or -1 if
        /// the group is not there.
        /// </summary>
        private int GetGroupIndex(ReportGroupNode groupNode)
        {
            return Query.Report.Groups.IndexOf(groupNode.Group);
        }
        /// <summary>
        /// Returns the position of the node's field in the report's output columns.
        /// </summary>
        private int GetColumnIndex(ReportColumnNode reportColumnNode)
        {
            return Report.OutputColumns.IndexOf(reportColumnNode.Field);
        }
    }
}
