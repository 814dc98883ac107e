/*
 * Renders a saved Query as a WPF tree node that previews its report setup. CreateNode_SavedQuery
 * builds the root header from the query's icon and name. It then attaches up to three child nodes:
 * an optional report title, a "Report based on" node and a configuration node. Last, it calls
 * UpdateTreeViewItem to fill the children. The "Report based on" node gets one child per data
 * source, each listing its range filters, plus a data-area filter built from the query attributes.
 * The configuration node shows either the calculated-field formula for select queries or the
 * output columns for cross-tab and pivot queries. SavedQuery and both child-node properties must
 * be set before UpdateTreeViewItem runs, because it reads all three.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class SavedQueryInfoTVI : TreeViewItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Margin used on every text block in the preview; only the colon separator widens its left
        /// and right sides to 4.
        /// </summary>
        private const double _defaultMargin = 1.7;
        /// <summary>
        /// One-way converter from a bool to one of two brushes. CreateNode_SavedQuery binds it to
        /// IsExpanded with both brushes Black, so the name keeps the same colour whether expanded
        /// or collapsed.
        /// </summary>
        public class HighlightColorConverter : IValueConverter
        {
            public Brush ColorOnTrue { get; set; }
            public Brush ColorOnFalse { get; set; }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The unboxing cast needs a bool; a null or non-bool value throws here.
                bool isSelected = (bool)value;
                if (isSelected)
                {
                    return ColorOnTrue;
                }
                else
                {
                    return ColorOnFalse;
                }
            }

            public object ConvertBack(object value, Type targetType, Object parameter, CultureInfo culture)
            {
                // The binding only flows from source to target, so converting back is refused.
                throw new NotSupportedException();
            }
        }

        // Keep track of a saved query and its projected tree items
        public Query SavedQuery { get; set; }

        public RoutedEventHandler CheckBoxSelectedEventHandler;

        /// <summary>
        /// Header texts are looked up from the label resource once, when the type is first used,
        /// and are shared by all instances.
        /// </summary>
        public static string REPORT_BASED_ON = AtlasLabelResource.GetLabel("@LBL316"); // Report based on
        public static string SUMMATION_ON_FIELDS = AtlasLabelResource.GetLabel("@LBL125"); // Summation on ...
        public static string REPORT_COLUMNS = AtlasLabelResource.GetLabel("@LBL150"); // Report columns

        TreeViewItem _reportBasedOnTVI = null;
        /// <summary>
        /// Swaps the "Report based on" child and keeps it at index 0. The outgoing node's expanded
        /// state is carried over, so the very first assignment leaves the new node collapsed. The
        /// value must be non-null, since the setter writes its IsExpanded.
        /// </summary>
        public TreeViewItem ReportBasedOnTVI
        {
            get { return _reportBasedOnTVI; }
            set
            {
                bool isExpanded = false;
                if (_reportBasedOnTVI != null)
                {
                    // preserve the value for IsExpanded
                    isExpanded = _reportBasedOnTVI.IsExpanded;
                    Items.Remove(_reportBasedOnTVI);
                }
                _reportBasedOnTVI = value;

                Items.Insert(0, ReportBasedOnTVI);
                _reportBasedOnTVI.IsExpanded = isExpanded;
            }
        }

        TreeViewItem _queryConfig = null;
        /// <summary>
        /// Same replace-and-carry-over rule as ReportBasedOnTVI, but the configuration node is
        /// appended, so it ends up after the other children.
        /// </summary>
        public TreeViewItem QueryConfigTVI
        {
            get { return _queryConfig; }
            set
            {
                bool isExpanded = false;
                if (_queryConfig != null)
                {
                    Items.Remove(_queryConfig);
                    isExpanded = _queryConfig.IsExpanded;
                }

                _queryConfig = value;
                Items.Add(_queryConfig);
                _queryConfig.IsExpanded = isExpanded;
            }
        }

        TreeViewItem _reportTitle = null;
        /// <summary>
        /// Also inserted at index 0. Because CreateNode_SavedQuery sets it after ReportBasedOnTVI,
        /// the order becomes title, "Report based on", configuration.
        /// </summary>
        public TreeViewItem ReportTitleTVI
        {
            get { return _reportTitle; }
            set
            {
                bool isExpanded = false;
                if (_reportTitle != null)
                {
                    Items.Remove(_reportTitle);
                    isExpanded = _reportTitle.IsExpanded;
                }

                _reportTitle = value;
                Items.Insert(0, _reportTitle);
                _reportTitle.IsExpanded = isExpanded;
            }
        }

        /// <summary>
        /// Rebuilds the contents of both child nodes from SavedQuery. Each populate step clears its
        /// node first, so calling this again replaces the items rather than duplicating them.
        /// </summary>
        public void UpdateTreeViewItem(ClientServiceResilientProxy client)
        {
            // data source hierarchy
            PopulateDataSource(ReportBasedOnTVI, client);
            // sum
            PopulateConfigurationNode(SavedQuery, QueryConfigTVI);
        }

        /// <summary>
        /// Builds one node per data source, keyed by data source key. It then files each range
        /// filter under the node whose key matches, and finally moves all the data source nodes
        /// under reportBasedOn.
        /// </summary>
        private void PopulateDataSource(TreeViewItem reportBasedOn, ClientServiceResilientProxy client)
        {
            // Create the data source tree items first
            Dictionary<string, TreeViewItem> dictSourceTVI = new Dictionary<string, TreeViewItem>();

            // Data sources sharing a key overwrite each other, so only the last one with that key
            // gets a node.
            foreach (DataSource ds in SavedQuery.DataSources)
            {
                TreeViewItem dataSourceTVI = CreateNode_DataSource(ds.Label);
                dictSourceTVI[ds.Key] = dataSourceTVI;
                dataSourceTVI.IsExpanded = true;
            }

            // Then assign the range filter fields to the proper data source.

            // Create a dummy range
            string dataAreaID;
            // RootDataArea is preferred. DataAreaId is the fallback, and if neither attribute is
            // present no data-area node is added.
            if (!SavedQuery.Attributes.TryGetValue(AtlasQueryAttributeName.RootDataArea, out dataAreaID))
            {
                // For backward compatibility - have not treat this as an error though
                SavedQuery.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId, out dataAreaID);
            }

            if (!string.IsNullOrEmpty(dataAreaID))
            {
                // A synthetic range filter holding the data area ID. It is always attached to the
                // primary data source.
                FieldString dataAreaRange = new FieldString(dataAreaID, SavedQuery.PrimaryDataSource, "DataAreaId");

                try
                {
                    // Takes the field's type and label from the server-side metadata. Any failure,
                    // in the call or in the field lookups, drops to the catch, which uses type
                    // "String" and label "DataAreaId".
                    Aot aot = client.AotByName(SavedQuery.DataConnection.Name, SavedQuery.PrimaryDataSource.Name);
                    AxField field = aot.Fields["DataAreaId"];

                    dataAreaRange.Attributes["Type"] = field.Attributes["Type"];
                    dataAreaRange.Attributes["Label"] = field.Attributes["Label"];
                }
                catch
                {
                    // Ignore and use common defintion
                    dataAreaRange.Attributes["Type"] = "String";
                    dataAreaRange.Attributes["Label"] = "DataAreaId";
                }

                var tviD = CreateNode_RangeFilter(dataAreaRange);
                // The primary data source's key must be among the DataSources keys, or the
                // dictionary lookup throws.
                dictSourceTVI[SavedQuery.PrimaryDataSource.Key].Items.Add(tviD);

            }

            // Filter
            foreach (FieldString range in SavedQuery.GetRangeFields())
            {
                // Every range's DataSourceKey must match a data source key; otherwise the lookup
                // throws.
                TreeViewItem dataSourceTVI = dictSourceTVI[range.DataSourceKey];
                TreeViewItem filter = CreateNode_RangeFilter(range);
                dataSourceTVI.Items.Add(filter);
            }

            // Add the populated data source as children of report based on
            reportBasedOn.Items.Clear();
            foreach (TreeViewItem child in dictSourceTVI.Values)
                reportBasedOn.Items.Add(child);
        }

        /// <summary>
        /// Builds the root node, then its children, then fills them. UpdateTreeViewItem must come
        /// last because it needs SavedQuery and both child nodes already set.
        /// </summary>
        public static SavedQueryInfoTVI CreateNode_SavedQuery(Query query,
            ClientServiceResilientProxy client)
        {
            // Retrieve the name
            var name = string.Empty;
            query.Attributes.TryGetValue(AtlasQueryAttributeName.Name, out name);
            // Retrieve the icon
            Image icon = ClientUtility.IconGet(query.QueryType.ToString());

            SavedQueryInfoTVI node = new SavedQueryInfoTVI();

            TextBlock name_text = new TextBlock()
            {
                FontWeight = FontWeights.UltraBold,
                Margin = new Thickness(_defaultMargin),
                Name = "lblQueryName",
            };
            // The name's foreground follows the node's own IsExpanded through the converter.
            Binding b = new Binding("IsExpanded");
            b.Source = node;
            b.Converter = new HighlightColorConverter() { ColorOnTrue = Brushes.Black, ColorOnFalse = Brushes.Black };
            name_text.SetBinding(TextBlock.ForegroundProperty, b);
            name_text.Text = name;
            node.SavedQuery = query;
            node.Header = AtlasUserControlHelper.CreateGridFromElements(icon, name_text);

            TreeViewItem simulatedReport = new TreeViewItem() { Header = REPORT_BASED_ON };
            // IsExpanded is set after assigning the node, because the setter overwrites it with
            // the carried-over state, which is false on first assignment.
            node.ReportBasedOnTVI = simulatedReport;
            node.ReportBasedOnTVI.IsExpanded = true;

            TreeViewItem queryConfig = new TreeViewItem() { Header = SUMMATION_ON_FIELDS };
            node.QueryConfigTVI = queryConfig;
            node.QueryConfigTVI.IsExpanded = true;

            string title;
            // A title node is added only when the query carries a ReportTitle attribute.
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.ReportTitle, out title))
            {
                node.ReportTitleTVI = new TreeViewItem() { Header = title };
            }
            node.UpdateTreeViewItem(client);

            return node;
        }

        /// <summary>
        /// Data source node header: the data-source icon beside the name in semi-bold.
        /// </summary>
        private static TreeViewItem CreateNode_DataSource(string datasourceName)
        {
            TreeViewItem dataSourceTVI = new TreeViewItem();

            Image dataSourceIcon = ClientUtility.IconGet("TreeDataSource");
            TextBlock dataSourceLabel = new TextBlock() { Text = datasourceName, 
                Margin = new Thickness(_defaultMargin),
                FontWeight = FontWeights.SemiBold
            };
            var datasourceGrid = AtlasUserControlHelper.CreateGridFromElements(dataSourceIcon, dataSourceLabel);
            dataSourceTVI.Header = datasourceGrid;
            return dataSourceTVI;
        }

        /// <summary>
        /// One filter row: an icon chosen by the "Type" attribute, the label in italics, a colon
        /// and the value in bold.
        /// </summary>
        private static TreeViewItem CreateNode_RangeFilter(FieldString range)
        {
            TreeViewItem tviRange = new TreeViewItem();
            string dataType = range.Attributes["Type"];
            Image icon = ClientUtility.IconGet(dataType);

            string label = range.Name;
            range.Attributes.TryGetValue("Label", out label);

            TextBlock fieldLabel = new TextBlock() { Text = label, FontStyle = FontStyles.Italic, Margin = new Thickness(_defaultMargin) };
            TextBlock fieldSeparator = new TextBlock() { Text = ":", Margin = new Thickness(4, _defaultMargin, 4, _defaultMargin) };
            TextBlock fieldValue = new TextBlock() { Text = range.Value.ToString(), FontWeight = FontWeights.Bold, Margin = new Thickness(_defaultMargin) };

            var rangeGrid = AtlasUserControlHelper.CreateGridFromElements(icon, fieldLabel, fieldSeparator, fieldValue);
            // Naming size groups for the columns after the icon lines up labels, colons and values
            // across filter rows whenever an ancestor is a shared-size scope.
            rangeGrid.ColumnDefinitions[1].SharedSizeGroup = "fieldName";
            rangeGrid.ColumnDefinitions[2].SharedSizeGroup = "fieldsep";
            rangeGrid.ColumnDefinitions[3].SharedSizeGroup = "fieldValue";

            tviRange.Header = rangeGrid;

            return tviRange;
        }

        /// <summary>
        /// Handlers are stored in the pr delegate. OnPropertyChanged invokes it with the given name
        /// and does nothing when no handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { pr += value; }
            remove { pr -= value; }
        }

        PropertyChangedEventHandler pr;

        public void OnPropertyChanged(string propertyName)
        {
            if (pr != null)
                pr(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fills the configuration node according to query type. SELECT and SelectConsolidated get
        /// a single formula node. The cross-tab and pivot types rename the header to REPORT_COLUMNS
        /// and list one node per Output column. Every other type leaves the node empty after
        /// clearing.
        /// </summary>
        private void PopulateConfigurationNode(Query query, TreeViewItem configNode)
        {
            configNode.Items.Clear();

            switch (query.QueryType)
            {
                case QueryType.SELECT:
                case QueryType.SelectConsolidated:
                    // Create dummy node for calculation where the number of outputs = 1
                    TreeViewItem formulaNode = CreateNode_ConfigFormula(query);
                    configNode.Items.Add(formulaNode);
                    return;
                case QueryType.CrossTab:
                case QueryType.CrossTabSummaryOnly:
                case QueryType.CrossTabConsolidated:
                case QueryType.CrossTabSummaryOnlyConsolidated:
                case QueryType.PivotTable:
                    configNode.Header = REPORT_COLUMNS;

                    foreach (Column column in query.Columns)
                    {
                        // Only Output columns are listed, each shown through its first field, so
                        // every such column needs at least one field.
                        if (column.ColumnType == ColumnType.Output)
                        {
                            // only area column type uses more than 1 at this moment
                            // However more than 1 field doesn't necessarily imply 
                            // single column / area column here a column could have
                            // more than 1 fields but with only 1 FieldString element
                            TreeViewItem columnNode = CreateNode_ConfigColumn(column.Fields[0]);
                            configNode.Items.Add(columnNode);
                        }
                    }

                    return;
                case QueryType.Variable:
                case QueryType.Lookup:
                case QueryType.Parameters:
                case QueryType.Insert:
                case QueryType.Update:
                case QueryType.Delete:
                default:
                    return;
            }
        }

        /// <summary>
        /// The icon comes from the aggregation name, falling back to the field's data type when the
        /// aggregation is None. The text shows the label, then the name in italics inside
        /// parentheses; a field labelled "Amount" and named "AMT" reads "Amount (AMT)".
        /// </summary>
        private static TreeViewItem CreateNode_ConfigColumn(FieldOutputField field)
        {
            string dataType = field.Aggregation == Aggregation.None ? 
                field.Type : field.Aggregation.ToString();
            string label = field.Label;
            string name = field.Name;
            
            Image dataSourceIcon = ClientUtility.IconGet(dataType);
            TextBlock labelVisual = new TextBlock() { Text = string.Format(" ({0})", name),
                FontStyle = FontStyles.Italic, Margin = new Thickness(_defaultMargin) };
            TextBlock nameVisual = new TextBlock() { Text = label, 
                Margin = new Thickness(_defaultMargin) };
            var datasourceGrid = AtlasUserControlHelper.CreateGridFromElements(
                dataSourceIcon, nameVisual, labelVisual);
            TreeViewItem columnNodeTVI = new TreeViewItem();
            // Shared groups keep the label and name columns aligned across column rows within a
            // shared-size scope.
            datasourceGrid.ColumnDefinitions[1].SharedSizeGroup = "columnLabel";
            datasourceGrid.ColumnDefinitions[2].SharedSizeGroup = "columnName";
            columnNodeTVI.Header = datasourceGrid;
            return columnNodeTVI;
        }

        /// <summary>
        /// The header starts as "No calculation" and changes only if a CalculatedField column
        /// exists; the first such column is used. Its calculation text is shown alone for
        /// SelectConsolidated, and also for SELECT when the column has several fields. Otherwise
        /// SELECT puts the first field's aggregation icon in front, so that column must have at
        /// least one field.
        /// </summary>
        private static TreeViewItem CreateNode_ConfigFormula(Query query)
        {
            // Adding a dummy node for clearing the calculation
            // Formula is now a single column
            TreeViewItem formula = new TreeViewItem() { Header = "No calculation" };

            Column calc = null;
            foreach (var column in query.Columns)
            {
                if (column.ColumnType == ColumnType.CalculatedField)
                {
                    calc = column;
                    break;
                }
            }

            if (calc != null)
            {
                string value = calc.Calculation;
                TextBlock fieldLabel = new TextBlock() { Text = value, FontStyle = FontStyles.Italic, Margin = new Thickness(_defaultMargin) };

                // This empty grid is kept only for query types other than the two handled below;
                // PopulateConfigurationNode calls this method just for those two.
                Grid content = new Grid();

                if (query.QueryType == QueryType.SelectConsolidated)
                {
                    content = AtlasUserControlHelper.CreateGridFromElements(fieldLabel);
                }
                else if (query.QueryType == QueryType.SELECT)
                {
                    if (calc.Fields.Count > 1)
                    {
                        content = AtlasUserControlHelper.CreateGridFromElements(fieldLabel);
                    }
                    else
                    {
                        // It should be the first element of fields collection (even if it exists)
                        Image icon = ClientUtility.IconGet(calc.Fields[0].Aggregation.ToString());
                        content = AtlasUserControlHelper.CreateGridFromElements(icon, fieldLabel);
                    }
                }

                formula.Header = content;
            }

            return formula;
        }
    }
}
