/*
 * Specializes the summary column-selection pane into a cache-formula pane in which the user picks
 * one aggregation (None, Average or Sum) that is applied to every numeric output field. The
 * constructor fills the aggregation list and disables the report-style choices, and the
 * aggregation selection handler writes the choice into the loaded query and reruns the query
 * transformation. Overridden hooks from the base class keep group and total tree nodes collapsed,
 * strip the context menus, stamp the aggregation onto newly added numeric columns and force the
 * query type to ReportSummary whenever the query is built. `_selectedAggregationCBI` is the shared
 * state read by every one of these paths through GetSelectedAggregation.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;

using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class AtlasUserContentControlCacheFormula : AtlasUserContentControlSummaryColumnSelection
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public AtlasUserContentControlCacheFormula() { }

        /// <summary>
        /// Last aggregation item seen selected; null is read as Aggregation.None by
        /// GetSelectedAggregation.
        /// </summary>
        AggregationComboBoxItem _selectedAggregationCBI;
        /// <summary>
        /// Shared by all instances; its order fixes the list order, so index 0 (None) is the
        /// default selection set in the constructor.
        /// </summary>
        static Aggregation[] availableAggregation = { Aggregation.None, Aggregation.Average, Aggregation.Sum };

        protected override void AddRemoveFieldApply(List<ReportTreeViewItem> selectedNodes, ReportTreeViewItem reportNode)
        {
            // The base call runs first so that nodes it adds are already present when
            // HideUnusedTreeNodes collapses them.
            base.AddRemoveFieldApply(selectedNodes, reportNode);

            //Hide unused menus.           
            HideUnusedTreeNodes();
        }
        
        /// <summary>
        /// Constructor from base class
        /// </summary>
        /// <param name="host">an instance of the host control.</param>
        public AtlasUserContentControlCacheFormula(AtlasUserControlBase host)
            : base(host)
        {
            try
            {
                // The lookup-formula grid is shown here as well as in HideUnusedTreeNodes, which
                // also runs on later refreshes.
                grdLookUpFormula.Visibility = System.Windows.Visibility.Visible;

                foreach (Aggregation _aggregation in availableAggregation)
                {
                    AggregationComboBoxItem aggregationCBI = new AggregationComboBoxItem(_aggregation);
                    aggregationCBI.Selected += AggregationList_Selected;
                    lstAggregation.Items.Add(aggregationCBI);
                }
                lstAggregation.SelectedIndex = 0;  

            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Failed to construct cache formula task pane", e);
                // The failure is logged and rethrown, so a pane that fails here is never returned
                // to the caller.
                throw;
            }
            
            //Hide unused menus.
            HideUnusedMenus();
        }

        private void AggregationList_Selected(object sender, RoutedEventArgs e)
        {
            // Stored before the query check so the choice is kept even when no query is loaded
            // yet; UpdateQuery applies it later.
            _selectedAggregationCBI = sender as AggregationComboBoxItem;
            if (_query != null)
            {
                UpdateAggregation(_query);
                // The query is updated first so that the transformation for the host's query type
                // sees the new aggregations.
                PerformQueryTransformation(_host.QueryType);
            }

            HideUnusedTreeNodes();
        }

        private void UpdateAggregation(Query query)
        {
            if (query != null)
            {
                // One aggregation is read once and applied to every numeric output field of every
                // data source; non-numeric fields keep theirs.
                Aggregation aggregation = GetSelectedAggregation();
                foreach (DataSource ds in query.DataSources)
                {
                    foreach (FieldOutputField ofield in ds.OutputFields.Values)
                    {
                        if (ofield.isNumeric())
                        {
                            ofield.Aggregation = aggregation;
                        }
                    }
                }
            }
        }

        private void HideUnusedMenus()
        {
            listReportStyle.IsEnabled = false;
            summaryReportStyle.IsEnabled = false;
            crossTabStyle.IsEnabled = false;
            pivotStyle.IsEnabled = false;
        }
        protected override void AtlasUserContentControlColumnSelection_QueryUpdated(Query query)
        {
            base.AtlasUserContentControlColumnSelection_QueryUpdated(query);

            foreach (DataSource dataSource in query.DataSources)
            {
                foreach (FieldOutputField outputField in dataSource.OutputFields.Values)
                {
                    if (outputField.isNumeric())
                    {
                        // Each numeric field overwrites the selection in turn, so the last numeric
                        // field wins; an aggregation not in the list (anything other than None,
                        // Average or Sum) sets the stored item to null, and later reads then yield
                        // None while the list keeps its old highlight.
                        _selectedAggregationCBI = GetAggregationComboBoxItem(outputField.Aggregation);
                        if (_selectedAggregationCBI != null)
                        {
                            // Setting IsSelected can raise the Selected handler above, which
                            // writes this aggregation back to every numeric field.
                            _selectedAggregationCBI.IsSelected = true;
                        }

                    }
                }   
            }
            
        }

        protected override void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding is repeated on every visibility change because the base handler may rebuild
            // or reshow the tree.
            base.AtlasUserContentControlBase_IsVisibleChanged(sender, e);
            HideUnusedTreeNodes();
        }

        private void HideUnusedTreeNodes()
        {
             // hide the group and total nodes when cache formula is selected.
            foreach (ReportTreeViewItem item in treeView.Items)
            {
                if (item.ReportNodeType == NodeType.NewGroup || item.ReportNodeType == NodeType.ReportTotal)
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }

            lblReturnField.Visibility = Visibility.Collapsed;
            lstReturnField.Visibility = Visibility.Collapsed;

            grdLookUpFormula.Visibility = System.Windows.Visibility.Visible;
        }

        protected override void AtlasUserContentControlColumnSelection_UpdateQuery(Query query)
        {
            base.AtlasUserContentControlColumnSelection_UpdateQuery(query);
            UpdateAggregation(query);
            // The type is set after the base call so that ReportSummary always wins over whatever
            // the base wrote.
            query.QueryType = QueryType.ReportSummary;
        }


        protected override ContextMenu ColumnSelectedContextMenu(Column reportColumn, string nodeLabel, bool managedColumn)
        {
            // Returning null gives selected columns no context menu at all in this pane.
            return null;
        }

        protected override ContextMenu ReportDetailContextMenu()
        {
            // Show only the add/remove field menu item.
            ContextMenu detailNodeContextMenu = base.ReportDetailContextMenu();
            foreach (MenuItem menuItem in detailNodeContextMenu.Items)
            {
                // Headers are compared with Equals on the header object, so only an item whose
                // header equals ADD_REMOVE_FIELD stays visible.
                if (!menuItem.Header.Equals(ADD_REMOVE_FIELD))
                {
                    menuItem.Visibility = Visibility.Collapsed;
                }
            }

            return detailNodeContextMenu;
        }

        protected override void PreprocessAddedReportItem(ReportTreeViewItem item)
        {
            // Only the column's first field decides; for example with Sum selected the icon type
            // becomes "Sum", and with None it falls back to the field's own Type.
            if (item.ReportColumn.Fields[0].isNumeric())
            {
                string type = item.ReportColumn.Fields[0].Type;
                Aggregation aggregation = GetSelectedAggregation();

                type = aggregation != Aggregation.None ? aggregation.ToString() : type;
                // Field and column are both given the same aggregation so they cannot disagree.
                item.ReportColumn.Fields[0].Aggregation = item.ReportColumn.Aggregation = aggregation;
                AtlasUserControlHelper.ChangeIcon(item, type);
            }
        }

        protected override void RefreshContentControl(Query query)
        {
            base.RefreshContentControl(query);

            if (query != null)
            {
                //Hide report total that we never show
                ReportDetailNode.ReportTotalItem.Visibility = Visibility.Collapsed;
                // The group-total node may be missing, so it is looked up and null-checked before
                // collapsing.
                if (GetReportGroupTotalNode() != null)
                {
                    GetReportGroupTotalNode().Visibility = Visibility.Collapsed;
                }
            }
        }

        private AggregationComboBoxItem GetAggregationComboBoxItem(Aggregation aggregation)
        {
            AggregationComboBoxItem aggregationCBI = null;

            foreach (AggregationComboBoxItem item in lstAggregation.Items)
            {
                // The first item whose Data equals the aggregation is returned; null means that
                // aggregation is not offered.
                if (item.Data == aggregation)
                {
                    aggregationCBI = item;
                    break;
                }
            }

            return aggregationCBI;
        }

        private Aggregation GetSelectedAggregation()
        {
            Aggregation aggregation = Aggregation.None;
            if (_selectedAggregationCBI != null)
            {
                aggregation = _selectedAggregationCBI.Data;
            }

            return aggregation;
        }
    }
}
