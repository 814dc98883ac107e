/*
 * Shows the lookup's columns as ReportColumnNode items and lets the user reorder or edit them. The
 * Columns list is rebuilt from Query.Lookup.Columns whenever that collection changes, and existing
 * nodes are reused by field. Every reorder, whether by drag or by the up and down commands, goes
 * through Query.MoveLookupColumns. The model change then triggers the rebuild, so Columns never
 * changes directly. Errors are caught and shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    /// <summary>
    /// Lets user configure "look up" style settings
    /// </summary>
    public class LookupStyleInspectorViewModel : StyleInspectorBaseViewModel, IReportColumnNodeCallback
    {
        public LookupStyleInspectorViewModel(IInspectorEditField callback, IAtlasController atlas, NewClientQuery query)
            : base(atlas, callback)
        {
            Query = query;
            if (Query!=null)
            {
                // Weak subscription; any change to the lookup's columns rebuilds the node list. A
                // null query leaves the list empty.
                System.Collections.Specialized.CollectionChangedEventManager.AddHandler(Query.Lookup.Columns,(a,b)=> BuildColumns());
                BuildColumns();
            }
            
        }

        void BuildColumns()
        {
            // Reuse the node that already holds this field, so it keeps its commands and state;
            // new fields get a node with move commands.
            var newCols = Query.Lookup.Columns.Select(column =>
                                                          {
                                                              var node =
                                                                  Columns.FirstOrDefault(n => n.Field == column);
                                                              if (node == null)
                                                              {
                                                                  node = new ReportColumnNode(this)
                                                                             {
                                                                                 Field = column
                                                                             };
                                                                  node.MoveUp = new CommandAction<ReportColumnNode>(
                                                                      MoveUp, CanMoveUp);
                                                                  node.MoveDown = new CommandAction<ReportColumnNode>(
                                                                      MoveDown, CanMoveDown);
                                                              }
                                                              return node;
                                                          }).ToList();
            // Clearing and refilling keeps Columns in the same order as Query.Lookup.Columns,
            // which the move methods depend on.
            Columns.Clear();
            Columns.AddRange(newCols);
        }
        public NewClientQuery Query { get; set; }
        readonly ObservableCollection<ReportColumnNode> _columns = new ObservableCollection<ReportColumnNode>();
        public ObservableCollection<ReportColumnNode> Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// Design-time instance with a null query. Each sample field gets a return location of "="
        /// plus its name, and the second column is hidden.
        /// </summary>
        public static LookupStyleInspectorViewModel Sample
        {
            get
            {
                var vm = new LookupStyleInspectorViewModel(null,null,null);
                List<NewField> fields;
                NewDataSource ds;
                NewField.CreateSamples(out ds, out fields);
                vm.Columns.AddRange(fields.Select(f =>
                        {
                            f.StyleProperties.LookupReturnLocation = String.Format("={0}", f.Name);
                            return new ReportColumnNode(vm) {Field = f};
                        }));
                vm.Columns.Skip(1).First().Field.StyleProperties.IsVisible = false;
                return vm;
            }
        }


        #region Show popup

        /// <summary>
        /// Not set in this class, so it stays null until a caller assigns it.
        /// </summary>
        PopupViewModel _popup;

        public PopupViewModel Popup
        {
            get { return _popup; }
            set { Set(() => Popup, ref _popup, value); }
        }

        /// <summary>
        /// Errors from the base EditField are shown to the user instead of propagating.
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
        #endregion

        #region Overrides of StyleInspectorBaseViewModel

        protected override List<IEditField> GetEditFields()
        {
            return Columns.Cast<IEditField>().ToList();
        }

        #endregion

        public RelayCommand<DragMoveParameter2> MoveLookupColumnCommand{
            get
            {
                // Indexes from the drag go to Query.MoveLookupColumns unchecked; any failure is
                // caught and shown.
                return new RelayCommand<DragMoveParameter2>(move =>
                {
                    try
                    {
                        var sIndex = move.From;
                        var tIndex = move.To;
                        Query.MoveLookupColumns(sIndex, tIndex);
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Unexpected error when moving lookup columns", ex);
                    }
                });
            }
        }

        #region Column movers

        void MoveUp(ReportColumnNode column)
        {
            try
            {
                // The node's index in Columns is used as the index in the lookup's columns, which
                // BuildColumns keeps aligned; index 3 becomes 2.
                var index = GetColumnIndex(column);
                Query.MoveLookupColumns(index, index - 1);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to move column up", ex);
            }
        }

        private int GetColumnIndex(ReportColumnNode column)
        {
            return Columns.IndexOf(column);
        }

        /// <summary>
        /// Only nodes after the first can move up; a node not in the list gives -1, so false.
        /// </summary>
        bool CanMoveUp(ReportColumnNode column)
        {
            return GetColumnIndex(column) > 0;
        }

        void MoveDown(ReportColumnNode column)
        {
            try
            {
                var index = GetColumnIndex(column);
                Query.MoveLookupColumns(index, index + 1);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to move column down", ex);
            }
        }

        bool CanMoveDown(ReportColumnNode column)
        {
            // The bound is the model's column count, which matches Columns.Count after each
            // rebuild; with 4 columns, index 3 gives false.
            return GetColumnIndex(column) < Query.Lookup.Columns.Count - 1;
        }

        #endregion
    }
}
