/*
 * Shows a drill-down query's result in an Infragistics XamDataGrid, with paging buttons and a
 * page-limit box. The constructor attaches the caller's record-activated handler, binds the
 * previous and next buttons to paging commands, and fills the page-limit box from the query's
 * attributes. UpdateGrid rebuilds the grid's fields, sorting, grouping and summaries from the
 * query's columns and then rebinds the result table. NextPage, PreviousPage and the page-limit
 * path change the query's paging and call UpdateQueryResult on the query; they don't rebuild the
 * grid themselves.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    /// <summary>
    /// Displays drill down results in a grid
    /// </summary>
    public partial class DrillDownGrid : System.Windows.Controls.UserControl
    {
        #region private

        /// <summary>
        /// Set once in the constructor; it supplies both the column definitions and the result
        /// table the grid shows.
        /// </summary>
        private DrillDownQueryBase _drillDownQuery;

        /// <summary>
        /// Resolved once, when the type initializes, from the label resource.
        /// </summary>
        public static string STR_APPLY = AtlasLabelResource.GetLabel("@LBL109");
        public static string STR_PAGE_LIMIT = "Page limit:";
        private DrillDownNextPageCommand _cmdNextPage = new DrillDownNextPageCommand("NextPage");
        private DrillDownPreviousPageCommand _cmdPreviousPage = new DrillDownPreviousPageCommand("PreviousPage");

        #endregion
        #region constructor

        public DrillDownQueryBase DrillDownQuery
        {
            get { return _drillDownQuery; }
        }

        public DrillDownGrid(DrillDownQueryBase drillDownQuery, EventHandler<RecordActivatedEventArgs> recordActivated)
        {
            this.InitializeComponent();

            // The caller's handler runs whenever a record in the grid is activated.
            xdgDrillDownGrid.RecordActivated += recordActivated;

            _drillDownQuery = drillDownQuery;

            // Link the buttons to the commands.
            cmdPrevious.Command = _cmdPreviousPage.Command;
            // The previous button passes itself as the command parameter.
            cmdPrevious.CommandParameter = cmdPrevious;
            // Registers the command with this control so that invoking it from the button is
            // handled here.
            CreateCommandBinding.SetCommand(this, _cmdPreviousPage);

            cmdNext.Command = _cmdNextPage.Command;
            CreateCommandBinding.SetCommand(this, _cmdNextPage);

            string limit;

            // The attribute is copied as raw text only if it is present; otherwise the box keeps
            // whatever text it was given in the XAML.
            if (drillDownQuery.Query.Attributes.TryGetValue(AtlasQueryAttributeName.PageLimit,out limit))
                txtPageLimit.Text = limit;
        }

        /// <summary>
        /// Expands only top-level records (nesting depth 0), so the first level, such as group-by
        /// groups, opens automatically while deeper levels keep the grid's default.
        /// </summary>
        private void RecordInitialized(object sender, InitializeRecordEventArgs e)
        {
            if (e.Record.NestingDepth == 0)
                e.Record.IsExpanded = true;
        }

        
        #endregion
        #region public interface

        /// <summary>
        /// Rebuilds the layout first so the fields exist before data is bound.
        /// </summary>
        public void UpdateGrid()
        {
            InitializeGridFieldLayout();


            // Set the data source for the XamDataGrid
            xdgDrillDownGrid.DataSource = null; // reset by force GUI refresh
            // Setting null first makes the grid rebind even when DefaultView returns the same view
            // as before.
            xdgDrillDownGrid.DataSource = _drillDownQuery.QueryResult.DefaultView;
            // Formats numbers and dates using the current culture.
            xdgDrillDownGrid.Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
        }

        /// <summary>
        /// Makes sure a first field layout exists, clears its fields, summaries and sort
        /// descriptions, then adds one unbound Field per query column, named by that column's first
        /// field key and labelled with the column label.
        /// </summary>
        private void InitializeGridFieldLayout()
        {
            Trace.WriteLine("FieldLayouts reinitialised");
            // Every later step uses FieldLayouts[0], so a layout is added when the grid has none.
            if (xdgDrillDownGrid.DefaultFieldLayout == null)
                xdgDrillDownGrid.FieldLayouts.Add(new FieldLayout());

            xdgDrillDownGrid.FieldLayouts[0].Fields.Clear();

            xdgDrillDownGrid.FieldLayouts[0].Settings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            xdgDrillDownGrid.FieldPositionChanged += new EventHandler<FieldPositionChangedEventArgs>(DrillDownGridFieldMoved);

            xdgDrillDownGrid.FieldSettings.AllowSummaries = true;
            xdgDrillDownGrid.FieldSettings.SummaryUIType = SummaryUIType.MultiSelectForNumericsOnly;
            xdgDrillDownGrid.FieldSettings.SummaryDisplayArea = SummaryDisplayAreas.BottomFixed;
            xdgDrillDownGrid.FieldLayouts[0].SummaryDefinitions.Clear();

            xdgDrillDownGrid.FieldLayouts[0].SortedFields.Clear();
            if (xdgDrillDownGrid.FieldLayoutSettings == null)
                xdgDrillDownGrid.FieldLayoutSettings = new FieldLayoutSettings();

            xdgDrillDownGrid.FieldLayoutSettings.AllowClipboardOperations = AllowClipboardOperations.Cut;


            // Each column must have at least one entry in Fields, because only Fields[0] is read.
            foreach (Column col in _drillDownQuery.Query.Columns)
            {
                string name = col.Fields[0].Key;
                string label = col.Label;
                Infragistics.Windows.DataPresenter.Field field = new Infragistics.Windows.DataPresenter.Field();
                field.Name = name;
                field.Label = label;
                xdgDrillDownGrid.FieldLayouts[0].Fields.Add(field);

                // Group columns become group-by sort descriptions and ignore SortOrder. Other
                // columns add an ascending or descending sort, and any other SortOrder value
                // leaves them unsorted. SortedFields follows the order of the query's columns.
                if (col.Group)
                {
                    xdgDrillDownGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription() { FieldName = field.Name, IsGroupBy = true });
                }
                else
                {
                    switch (col.SortOrder)
                    {
                        case AtlasCommon.SortOrder.Ascending: xdgDrillDownGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription() { FieldName = field.Name, Direction = ListSortDirection.Ascending }); break;
                        case AtlasCommon.SortOrder.Descending: xdgDrillDownGrid.FieldLayouts[0].SortedFields.Add(new FieldSortDescription() { FieldName = field.Name, Direction = ListSortDirection.Descending }); break;
                    }
                }

                // Every drill-down field is read-only.
                field.Settings.AllowEdit = false;
                field.Visibility = Visibility.Visible;

                // Aggregate columns are typed as double. AXField columns of type "Int64",
                // "Integer" or "Real" take their type from TypeUtil, get right-aligned labels, and
                // get a Sum summary if their aggregation is not None. "Date" columns only get
                // their type, and any other type keeps the grid defaults.
                switch (col.ColumnType)
                {
                    case ColumnType.Aggregate:
                        field.Settings.EditAsType = typeof(double);
                        break;

                    case ColumnType.AXField:
                        switch (col.Fields[0].Type)
                        {
                            case "Int64":
                            case "Integer":
                            case "Real":
                                field.Settings.EditAsType = TypeUtil.DataType(col.Fields[0].Type);
                                field.Settings.LabelTextAlignment = TextAlignment.Right;

                                if (col.Aggregation != AtlasCommon.Aggregation.None)
                                {
                                    // Shown in the fixed bottom summary area configured above.
                                    SummaryDefinition summDef = new SummaryDefinition();
                                    summDef.SourceFieldName = field.Name;
                                    summDef.Calculator = SummaryCalculator.Sum;
                                    xdgDrillDownGrid.FieldLayouts[0].SummaryDefinitions.Add(summDef);

                                    summDef.StringFormat = "Balance = {0:C02}";
                                }

                                field.Settings.LabelTextAlignment = TextAlignment.Right;
                                break;

                            case "Date":
                                field.Settings.EditAsType = TypeUtil.DataType(col.Fields[0].Type);
                                break;
                        }
                        break;
                }
            }
        }
         
        /// <summary>
        /// Shows the wait cursor while the query moves forward one page and reloads its result.
        /// </summary>
        public void NextPage()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            this.DrillDownQuery.NextPage();
            this.DrillDownQuery.UpdateQueryResult();
            this.Cursor = System.Windows.Input.Cursors.Arrow;

        }

        /// <summary>
        /// Mirrors NextPage, moving the query back one page.
        /// </summary>
        public void PreviousPage()
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            this.DrillDownQuery.PreviousPage();
            this.DrillDownQuery.UpdateQueryResult();
            this.Cursor = System.Windows.Input.Cursors.Arrow;

        }

        private void DrillDownGridFieldMoved(object sender, FieldPositionChangedEventArgs e)
        {
        }

        private void cmdPrevious_Click(object sender, RoutedEventArgs e)
        { 
        }

        private void cmdNext_Click(object sender, RoutedEventArgs e)
        { 
        }

        /// <summary>
        /// Marking the event handled rejects the typed text, so only digits reach the box from
        /// typing.
        /// </summary>
        private void txtPageLimit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericChars(e.Text);
        }

        /// <summary>
        /// Returns true only when every character is a digit, so an empty string also returns true.
        /// For example, "12a" fails on 'a' and returns false.
        /// </summary>
        private bool AreAllValidNumericChars(string str)
        {
            bool ret = true;

            int len = str.Length;

            for (int i = 0; i < len; i++)
            {
                char c = str[i];

                ret &= Char.IsDigit(c);
            }

            return ret;
        }

        private void cmdApplyPageLimit_Click(object sender, RoutedEventArgs e)
        {
            SetPageLimit();
        }

        /// <summary>
        /// Text that is empty, non-numeric or too large for an int (for example "99999999999")
        /// fails TryParse and changes nothing.
        /// </summary>
        private void SetPageLimit()
        {
            string text = txtPageLimit.Text;

            int limit;

            if (int.TryParse(text, out limit))
            {
                SetPageLimit(limit);
            }
        }

        /// <summary>
        /// Pressing Enter applies the limit the same way the Apply button does.
        /// </summary>
        private void txtPageLimit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SetPageLimit();
            }
        }

        /// <summary>
        /// Returns to page 1 with the new page size, then reloads the query's result.
        /// </summary>
        private void SetPageLimit(int pageLimit)
        {
            this.DrillDownQuery.PaginateQuery(1, pageLimit);
            this.DrillDownQuery.UpdateQueryResult();
        }
        #endregion
    }
}
