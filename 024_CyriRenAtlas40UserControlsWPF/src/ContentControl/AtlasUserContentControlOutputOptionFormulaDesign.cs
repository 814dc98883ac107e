/*
 * Drives a task-pane editor that turns a report query into a lookup formula. The user picks a
 * non-numeric return field, one aggregation (None, Max or Min) that is applied to the numeric
 * fields, a default value and, on worksheet hosts, an overwrite method. The QueryUpdated override
 * receives the current query, stores it in _query and restores the controls from its attributes
 * through RefreshContent. Selection handlers keep _selectedField and _selectedAggregationCBI
 * current, and the UpdateQuery override writes them back as query attributes, field aggregations
 * and the Lookup query type. UpdateReturnFieldList rebuilds the field choices whenever the columns
 * change or the pane's visibility changes.
 */
using DevComponents.WpfRibbon;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using System.Windows;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    internal class AtlasUserContentControlOutputOptionFormulaDesign : AtlasUserContentControlReportColumnSelection
    {
        /// <summary>
        /// Aggregation item last selected. Null is read as None by GetSelectedAggregation.
        /// </summary>
        private AggregationComboBoxItem _selectedAggregationCBI;
        /// <summary>
        /// Return field the formula uses. It survives rebuilds of the list by matching field keys,
        /// and UpdateQuery writes it to FormulaField.
        /// </summary>
        private CustomComboBoxItem<Column> _selectedField;
        /// <summary>
        /// Every column that has fields, keyed by its first field's key, numeric ones included even
        /// though they are not listed in lstReturnField. RefreshContent looks up the stored formula
        /// field here.
        /// </summary>
        private Dictionary<string, CustomComboBoxItem<Column>> _selectableFields = new Dictionary<string, CustomComboBoxItem<Column>>();
        /// <summary>
        /// The only aggregations offered. GetAggregationComboBoxItem returns null for any other
        /// value read back from a query.
        /// </summary>
        private static Aggregation[] availableAggregation = new Aggregation[] { Aggregation.None, Aggregation.Max, Aggregation.Min };

        public AtlasUserContentControlOutputOptionFormulaDesign(AtlasUserControlBase host)
            : base(host)
        {
            try
            {
                // Shows the lookup-specific controls. The overwrite method controls appear only
                // when the host is a worksheet.
                grdLookUpFormula.Visibility = Visibility.Visible;
                lstDefaultValue.Visibility = Visibility.Visible;
                lblDefaultValue.Visibility = Visibility.Visible;

                if (host.HostType == HostTypes.Worksheet)
                {
                    lblOverwriteMethod.Visibility = lstOverwriteMethod.Visibility = System.Windows.Visibility.Visible;
                }
                
                // Aggregation items share the return-field handler, which tells the two kinds of
                // item apart by sender type.
                foreach (Aggregation aggr in availableAggregation)
                {
                    AggregationComboBoxItem i = new AggregationComboBoxItem(aggr);
                    i.Selected += new RoutedEventHandler(lstReturnFields_Selected);
                    lstAggregation.Items.Add(i);
                }

                lstAggregation.SelectedIndex = 0;
                this.ReportTitleImage = QueryType.Lookup.ToString();
                this.listReportStyle.IsEnabled = false;
                this.summaryReportStyle.IsEnabled = false;
                this.crossTabStyle.IsEnabled = false;
                this.pivotStyle.IsEnabled = false;
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so construction still fails for the caller.
                AtlasEventLog.Write("Failed to construct Lookup Design Task pane", ex);
                throw;
            }
        }

        protected override void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                base.AtlasUserContentControlBase_IsVisibleChanged(sender, e);
                // The return field list is rebuilt only when a query is loaded. The title is reset
                // in either case.
                if (_query != null)
                    UpdateReturnFieldList(_query.Columns);
                SetLookupReportTitle();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(String.Format("Error exception in Lookup Formula content control"), ex);
                throw;
            }
        }

        private void SetLookupReportTitle()
        {
            this.ReportTitleNode.NodeTextBlock.Text = ClientHelper.GetQueryTypeLabel(QueryType.Lookup);
        }

        /// <summary>
        /// Rebuilds _selectableFields and lstReturnField from the given columns, skipping columns
        /// with no fields. Each item reads "field label (table label)", with the table label taken
        /// from the Aot attribute "Label". The previously selected field is selected again if its
        /// key still appears; otherwise the first column is selected. A duplicate first-field key
        /// makes Dictionary.Add throw, and that is logged and rethrown.
        /// </summary>
        public void UpdateReturnFieldList(List<Column> columns)
        {
            try
            {
                _selectableFields.Clear();

                bool first = false;
                CustomComboBoxItem<Column> firstItem = null;

                //temporarily store aot attributes
                Dictionary<string, Aot> aotAttributes = new Dictionary<string, Aot>();

                foreach (Column column in columns.Where(col => col.Fields.Count > 0))
                {
                    CustomComboBoxItem<Column> item = new CustomComboBoxItem<Column>(column);

                    //get the aot name for the field just processed
                    string table = UploadDesignerUtility.GetFieldFromColumn(column).DsName;

                    Aot value;
                    //check if the table is already queried
                    if (!aotAttributes.TryGetValue(table, out value))
                    {
                        // The table is fetched only on a cache miss, so three columns from two
                        // tables cause two AotByName calls.
                        value = _host.Client.AotByName(_query.DataConnection.Name, table);
                        aotAttributes.Add(table, value);
                    }

                    string aotLabel = value.Attributes["Label"];
                    
                    item.Content = string.Format("{0} ({1})", UploadDesignerUtility.GetFieldFromColumn(column).Label, aotLabel);

                    item.Selected += new RoutedEventHandler(lstReturnFields_Selected);
                    // The dictionary key is column.Fields[0].Key, while the reselect check below
                    // compares GetFieldKeyFromColumn values.
                    _selectableFields.Add(column.Fields[0].Key, item);
                    if (!first)
                    {
                        firstItem = item;
                        first = true;
                    }

                    // A matching key replaces the first item and rebinds _selectedField to the new
                    // item object, because the old items were dropped from the dictionary.
                    if (_selectedField != null && UploadDesignerUtility.GetFieldKeyFromColumn(_selectedField.Data).Equals(UploadDesignerUtility.GetFieldKeyFromColumn(item.Data)))
                    {
                        firstItem = item;
                        _selectedField = item;
                    }
                }

                if (firstItem != null)
                    firstItem.IsSelected = true;

                // Numeric fields are kept out of the visible list but remain in _selectableFields.
                lstReturnField.Items.Clear();
                foreach (var h in _selectableFields.Values)
                {
                    if (!h.Data.Fields[0].isNumeric())
                        lstReturnField.Items.Add(h);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(String.Format("Error exception in Lookup Formula content control: UpdateReturnFieldList"), ex);
                throw;
            }
        }

        /// <summary>
        /// Shared Selected handler. A new aggregation is applied to the loaded query at once, and
        /// the query is retransformed for the host's current type. A field choice is only recorded;
        /// UpdateQuery writes it out later.
        /// </summary>
        private void lstReturnFields_Selected(object sender, RoutedEventArgs e)
        {
            if (sender is AggregationComboBoxItem)
            {
                _selectedAggregationCBI = sender as AggregationComboBoxItem;
                if (_query != null)
                {
                    UpdateAggregation(_query);
                    this.PerformQueryTransformation(_host.QueryType);
                    SetLookupReportTitle();
                }
            }
            else if( sender is CustomComboBoxItem<Column>)
            {
                _selectedField = sender as CustomComboBoxItem<Column>;
            }
        }

        /// <summary>
        /// Before the base applies added or removed fields, each column's own aggregation is
        /// cleared and only numeric fields receive the selected aggregation. The return list is
        /// then rebuilt from just these columns.
        /// </summary>
        protected override void AddRemoveFieldApply(List<Common.ReportTreeViewItem> selectedNodes, Common.ReportTreeViewItem reportDetail)
        {
            List<Column> updatedColumns = new List<Column>();
            Aggregation aggregation = GetSelectedAggregation();
            foreach (var item in selectedNodes)
            {
                item.ReportColumn.Aggregation = Aggregation.None;
                foreach (FieldOutputField field in item.ReportColumn.Fields)
                {
                    if (field.isNumeric())
                    {
                        field.Aggregation = aggregation;
                    }
                }
                updatedColumns.Add(item.ReportColumn);
            }
            UpdateReturnFieldList(updatedColumns);
            base.AddRemoveFieldApply(selectedNodes, reportDetail);
        }

        protected override void RefreshContentControl(Query query)
        {
            // With a null query nothing is refreshed, not even the base.
            if (query != null)
            {
                base.RefreshContentControl(query);

                //hide the report header and footer total node
                this.ReportDetailNode.ReportTotalItem.Visibility = System.Windows.Visibility.Collapsed;

                // The group total node is collapsed only when one exists.
                if (GetReportGroupTotalNode() != null)
                    GetReportGroupTotalNode().Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// For a numeric first field, sets both the field and the column aggregation to the
        /// selection. The icon is keyed by the aggregation name, or by the field type under None;
        /// for example Max gives the icon key "Max".
        /// </summary>
        protected override void PreprocessAddedReportItem(Common.ReportTreeViewItem item)
        {
            if (item.ReportColumn.Fields[0].isNumeric())
            {
                string fieldType = item.ReportColumn.Fields[0].Type;
                Aggregation aggregation = GetSelectedAggregation();
                fieldType = aggregation == Aggregation.None ? fieldType : aggregation.ToString();
                item.ReportColumn.Fields[0].Aggregation = item.ReportColumn.Aggregation = aggregation;
                AtlasUserControlHelper.ChangeIcon(item, fieldType);
            }
        }

        /// <summary>
        /// Writes the designer state into the query after the base update: the aggregation, the
        /// Lookup type on both query and host, the formula field key and column order, the initial
        /// value and the overwrite method. When no field is chosen, LookupInitialValue stays "*".
        /// </summary>
        protected override void AtlasUserContentControlColumnSelection_UpdateQuery(Query query)
        {
            base.AtlasUserContentControlColumnSelection_UpdateQuery(query);
            string result = "*";
            
            //update selected aggregation. For now, we will use the selected one for all numeric datasource
            UpdateAggregation(query);

            _host.QueryType = query.QueryType = QueryType.Lookup;
            if (_selectedField != null)
            {
                query.Attributes[AtlasQueryAttributeName.FormulaField] = UploadDesignerUtility.GetFieldKeyFromColumn(_selectedField.Data);
                query.Attributes[AtlasQueryAttributeName.FormulaColumnOrder] = _selectedField.Data.Order.ToString();

                // Index 0 fetches a real first value, index 1 stores an empty string, and index 2
                // or any other index, including -1 for no selection, stores "*".
                switch (this.lstDefaultValue.SelectedIndex)
                {
                    //first value
                    case 0:
                        //startRowIndex = 1; since 0 is reserved for SelectAll
                        Query cloneQuery = ObjectCopier.Clone<Query>(query);
                        cloneQuery.Attributes[AtlasQueryAttributeName.WsrRowOffset] = "1";//Skip first row
                        // The row offset is set only on the clone, so it never reaches the query
                        // being saved. If the result has no rows, result keeps "*".
                        AtlasCommon.Type.QueryResult res = _host.Client.QueryGet(cloneQuery);
                        res.InitReader();
                        if (res.Count() > 0 && res.Read())
                        {
                            result = res.GetStringValue(UploadDesignerUtility.GetFieldKeyFromColumn(_selectedField.Data));
                        }
                        break;
                    //blank
                    case 1:
                        result = "";
                        break;
                    case 2:
                    //select all
                    default:
                        result = "*";
                        break;
                }
            }

            query.Attributes[AtlasQueryAttributeName.LookupInitialValue] = result;

            // The overwrite method is stored by its enum name only when the combo holds a
            // QueryInsertMethod. Otherwise any earlier attribute is removed.
            if (lstOverwriteMethod.SelectedItem != null && lstOverwriteMethod.SelectedItem is AtlasCommon.Type.QueryInsertMethod)
            {
                query.Attributes[AtlasQueryAttributeName.FormulaOverwriteMethod] = ((AtlasCommon.Type.QueryInsertMethod)lstOverwriteMethod.SelectedItem).ToString();
            }
            else
            {
                query.Attributes.Remove(AtlasQueryAttributeName.FormulaOverwriteMethod);
            }
        }

        /// <summary>
        /// Gives every numeric output field in every data source, and every column from
        /// NumericColumns(true), the same aggregation. With Max or Min, each non-primary data
        /// source is switched to an inner join; with None, join modes are left as they are. A null
        /// query is ignored.
        /// </summary>
        private void UpdateAggregation(Query query)
        {
            if (query != null)
            {
                Aggregation aggregation = GetSelectedAggregation();

                //update selected aggregation. For now, we will use the selected one for all numeric datasource
                foreach (DataSource ds in query.DataSources)
                {
                    foreach (FieldOutputField field in ds.OutputFields.Values)
                    {
                        if (field.isNumeric())
                        {
                            field.Aggregation = aggregation;
                        }
                    }

                    if (aggregation != Aggregation.None && ds != query.PrimaryDataSource)
                        ds.JoinMode = DataSourceJoinMode.Inner;

                }
                foreach (Column column in query.NumericColumns(true))
                {
                    column.Aggregation = aggregation;
                    column.Fields[0].Aggregation = aggregation;
                }
            }
        }

        private Aggregation GetSelectedAggregation()
        {
            // Stays None until an aggregation item has been selected.
            Aggregation aggregation = Aggregation.None;
            if (_selectedAggregationCBI != null)
                aggregation = _selectedAggregationCBI.Data;
            return aggregation;
        }

        protected override void AtlasUserContentControlColumnSelection_QueryUpdated(AtlasCommon.Type.Query query)
        {
            try
            {
                // _query is stored before the base handler runs.
                _query = query;
                base.AtlasUserContentControlColumnSelection_QueryUpdated(query);

                string overwriteMethod;
                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.FormulaOverwriteMethod, out overwriteMethod))
                {
                    AtlasCommon.Type.QueryInsertMethod newMethod;
                    // The name is parsed case-insensitively. If parsing fails, Enum.TryParse
                    // leaves the enum's default value, and that value is selected.
                    Enum.TryParse(overwriteMethod, true, out newMethod);
                    lstOverwriteMethod.SelectedItem = newMethod;
                }
                else
                {
                    // A query with no stored method starts with Overwrite.
                    lstOverwriteMethod.SelectedItem = AtlasCommon.Type.QueryInsertMethod.Overwrite;
                }
                RefreshContent();

            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(String.Format("Exception Lookup Formula Content Control: Query Updated"), ex);
                throw;
            }
        }

        /// <summary>
        /// Restores the field, default value and aggregation controls from _query's attributes,
        /// after rebuilding the field list.
        /// </summary>
        protected void RefreshContent()
        {
            if (_query != null)
            {
                UpdateReturnFieldList(_query.Columns);

                //load the chosen column among the column list
                string columnKey = string.Empty; //initial value
                if (_query.Attributes.ContainsKey(AtlasQueryAttributeName.FormulaField)) columnKey = _query.Attributes[AtlasQueryAttributeName.FormulaField];
                // The stored field is reselected only when it is still among the columns.
                if (_selectableFields.ContainsKey(columnKey))
                {
                    _selectedField = _selectableFields[columnKey];
                    _selectedField.IsSelected = true;
                }

                //load the default value list from the 3 options; First, Blank, Select All
                string initialValue;
                // A missing value maps to First, an empty one to Blank and "*" to Select All. Any
                // other text, such as a value fetched earlier for First, also maps to First, which
                // mirrors the switch in UpdateQuery.
                if (!_query.Attributes.TryGetValue(AtlasQueryAttributeName.LookupInitialValue, out initialValue))
                {
                    lstDefaultValue.SelectedItem = lstItemFirst;
                }
                else if(string.IsNullOrEmpty(initialValue))
                {
                    lstDefaultValue.SelectedItem = lstItemBlank;
                }
                else if (initialValue.Equals("*"))
                {
                    lstDefaultValue.SelectedItem = lstItemSelectAll;
                }
                else
                {
                    lstDefaultValue.SelectedItem = lstItemFirst;
                }

                //load selected aggregation
                Aggregation selectedAggregation = Aggregation.None;
                bool selectedAggregationFound = false;
                foreach (DataSource ds in _query.DataSources)
                {
                    foreach (FieldOutputField field in ds.OutputFields.Values)
                    {
                        if (!selectedAggregationFound && field.Aggregation != Aggregation.None)
                        {
                            selectedAggregationFound = true;
                            selectedAggregation = field.Aggregation;
                            break;
                        }
                    }

                    if (selectedAggregationFound)
                        break;
                }
                _selectedAggregationCBI = GetAggregationComboBoxItem(selectedAggregation);
                if (_selectedAggregationCBI != null)
                    _selectedAggregationCBI.IsSelected = true;
            }
        }

        private AggregationComboBoxItem GetAggregationComboBoxItem(Aggregation aggregation)
        {
            AggregationComboBoxItem selected = null;

            // Linear scan. Every item is an AggregationComboBoxItem added in the constructor.
            foreach (AggregationComboBoxItem cb in lstAggregation.Items)
            {
                if (cb.Data == aggregation)
                {
                    selected = cb;
                    break;
                }
            }

            return selected;
        }

        /// <summary>
        /// Hides the base PaneItem with a member that forwards both get and set to it.
        /// </summary>
        public new PaneItem PaneItem
        {
            get { return base.PaneItem; }
            set { base.PaneItem = value; }
        }
    }
}
