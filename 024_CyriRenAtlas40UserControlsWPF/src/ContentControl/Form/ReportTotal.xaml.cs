/*
 * Lets the user choose, for each column under a report total node, whether its total is a sum, a
 * count, a fixed text or nothing, and writes that choice onto the report columns. The constructors
 * copy the given node into an editable tree, or first fill a list of report levels. Each child in
 * the tree gets a context menu and focus handlers that keep SelectedNode current. Menu items,
 * command buttons and click handlers all go through SetColumnReportType, which replaces the
 * selected child with a new node of the matching kind. ApplyChanges later rebuilds the source
 * node's children from the edited tree, either from the Apply button or when the report level
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.Properties;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for ReportTotal.xaml
    /// </summary>
    public partial class ReportTotal : frmBase
    {
        /// <summary>
        /// Command models for the Sum, Count, Text and None buttons; AttachCommands wires each one
        /// to its button and registers it on this form.
        /// </summary>
        private CommandModel _commandSum = new ReportTotalSumCommand("Sum");
        private CommandModel _commandCount = new ReportTotalCountCommand("Count");
        private CommandModel _commandText = new ReportTotalTextCommand("Text");
        private CommandModel _commandNone = new ReportTotalNoneCommand("None");
        /// <summary>
        /// Tree child that the next total change applies to; it is set by right-click and by focus,
        /// and reset to null whenever the tree is rebuilt.
        /// </summary>
        private ReportTreeViewItem _selectedNode;
        private readonly ClientServiceResilientProxy _client;
        /// <summary>
        /// Report total node being edited; ApplyChanges rewrites its children, and a change in the
        /// level list replaces it with the chosen item's node.
        /// </summary>
        private ReportTreeViewItem _reportTotalNode;
        /// <summary>
        /// Only set by the list constructor; holds the report levels offered in lstReportLevel.
        /// </summary>
        private List<ReportTreeViewItem> _reportTotalNodes;

        /// <summary>
        /// Kinds of total a column can take; Text and None both leave Aggregation at None and
        /// differ only in the node kind and the Deduct attribute.
        /// </summary>
        public enum TotalType { Sum, Count, Text, None };

        public static string TOOLTIP_STR_SUM = "Sum";
        public static string TOOLTIP_STR_COUNT = "Count";
        public static string TOOLTIP_STR_TEXT = "Text";
        public static string TOOLTIP_STR_NONE = "None";
        public static string TOOLTIP_STR_APPLYCHANGES = "Apply changes";

        public static string REPORT_TOTAL_TITLE = "Report Total";
        /// <summary>
        /// Resolved once, when the type is initialised, through the label resource.
        /// </summary>
        public static string REPORT_LEVEL = AtlasLabelResource.GetLabel("@LBL259");

        public ReportTotal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Single-level editor: the tree is filled from the given node at once, and no level list
        /// is filled.
        /// </summary>
        public ReportTotal(ClientServiceResilientProxy client, ReportTreeViewItem reportTotalNode, AtlasUserControlBase host)
            : base(host)
        {
            InitializeComponent();
            
            Location();

            _client = client;
            _reportTotalNode = reportTotalNode;

            // Populate Report Total Tree
            PopulateReportTotal(reportTotalNode);

            AttachCommands();
        }

        public ReportTreeViewItem SelectedNode {
            get {
                return _selectedNode;
            }
            set {
                _selectedNode = value;
            }
        }

        /// <summary>
        /// Each button passes itself as the command parameter, and the matching model is also
        /// registered on the form through CreateCommandBinding.
        /// </summary>
        private void AttachCommands()
        {
            cmdSum.Command = (ICommand)_commandSum.Command;
            cmdSum.CommandParameter = cmdSum;
            CreateCommandBinding.SetCommand(this, _commandSum);

            cmdCount.Command = (ICommand)_commandCount.Command;
            cmdCount.CommandParameter = cmdCount;
            CreateCommandBinding.SetCommand(this, _commandCount);

            cmdText.Command = (ICommand)_commandText.Command;
            cmdText.CommandParameter = cmdText;
            CreateCommandBinding.SetCommand(this, _commandText);

            cmdNone.Command = (ICommand)_commandNone.Command;
            cmdNone.CommandParameter = cmdNone;
            CreateCommandBinding.SetCommand(this, _commandNone);
        }

        /// <summary>
        /// Multi-level editor: fills the level list and marks the entry for
        /// selectedReportTotalNode; this constructor does not call PopulateReportTotal directly.
        /// </summary>
        public ReportTotal(ClientServiceResilientProxy client, ReportTreeViewItem selectedReportTotalNode, List<ReportTreeViewItem> reportTotalNodes, AtlasUserControlBase host )
            : base(host)
        {
            InitializeComponent();

            Location();
            _client = client;
            _reportTotalNode = selectedReportTotalNode;
            _reportTotalNodes = reportTotalNodes;

            PopulateReportTotalList(_reportTotalNodes);
            AttachCommands();
        }

        /// <summary>
        /// Levels are matched by their displayed text, so every entry whose caption equals that of
        /// _reportTotalNode gets IsSelected set.
        /// </summary>
        public void PopulateReportTotalList(List<ReportTreeViewItem> reportTotalList)
        {
            foreach (ReportTreeViewItem reportTotalNode in reportTotalList)
            {
                var item = new CustomComboBoxItem<ReportTreeViewItem>(reportTotalNode);
                item.Content = reportTotalNode.NodeTextBlock.Text;
                if (reportTotalNode.NodeTextBlock.Text.Equals(_reportTotalNode.NodeTextBlock.Text))
                {
                    item.IsSelected = true;
                }

                lstReportLevel.Items.Add(item);
            }
        }

        /// <summary>
        /// Builds the editable tree from a fresh root of kind ReportTotal, with one new tree item
        /// for each child of reportTotalNode, so edits change these new items until ApplyChanges
        /// copies them back.
        /// </summary>
        private void PopulateReportTotal(ReportTreeViewItem reportTotalNode)
        {
            treeView.Items.Clear();
            // The old items are gone, so a stale selection must not be used by later menu clicks
            // or buttons.
            SelectedNode = null;

            var reportTotalTreeViewItem = new ReportTreeViewItem(reportTotalNode.ImageStr, reportTotalNode.Text, NodeType.ReportTotal);

            reportTotalTreeViewItem.IsExpanded = true;
            treeView.Items.Add(reportTotalTreeViewItem);

            foreach (ReportTreeViewItem node in reportTotalNode.Items) {
                var child = new ReportTreeViewItem(node.ImageStr, node.Text, node.ReportNodeType, node.ReportColumn);

                // Sum needs a numeric column: a Structure column qualifies outright, otherwise the
                // first field decides; a column with no fields counts as non-numeric.
                var isNumeric = node.ReportColumn.ColumnType == ColumnType.Structure || (node.ReportColumn.Fields.Count > 0 && node.ReportColumn.Fields[0].isNumeric());
                // Focus and right-click both set SelectedNode, which the menu and the buttons act
                // on.
                child.ContextMenu = ReportTotalChildContextMenu(isNumeric);
                child.GotFocus +=NodeGotFocus;
                child.MouseRightButtonUp += NodeSelected_MouseRightButtonUp;
                reportTotalTreeViewItem.Items.Add(child);

                // Text nodes need click-to-edit and commit-on-blur handlers; SetColumnReportType
                // attaches the same ones to newly made Text nodes.
                if (child.ReportNodeType == NodeType.Text) {  //attach event handler for text node
                    AttachTextNodeEvent(child);                  
                }
            }     
        }

        /// <summary>
        /// Right-click sets the target before the context menu item runs, since the menu handler
        /// reads SelectedNode and not its own sender.
        /// </summary>
        void NodeSelected_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectedNode = (ReportTreeViewItem)sender;
        }

        /// <summary>
        /// Item names must match the strings switched on in ReportTotalChildMenuItem_Clicked; only
        /// Sum can be disabled, and the other three are always enabled.
        /// </summary>
        private ContextMenu ReportTotalChildContextMenu(bool numeric)
        {
            var contextMenu = new ContextMenu();

            var menuItem = new MenuItem();
            menuItem.Header = "Sum";
            menuItem.Name = "Sum";
            menuItem.Click += ReportTotalChildMenuItem_Clicked;
            menuItem.IsEnabled = numeric;
            contextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "Count";
            menuItem.Name = "Count";
            menuItem.Click += ReportTotalChildMenuItem_Clicked;
            contextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "Text";
            menuItem.Name = "Text";
            menuItem.Click += ReportTotalChildMenuItem_Clicked;
            contextMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = "None";
            menuItem.Name = "None";
            menuItem.Click += ReportTotalChildMenuItem_Clicked;
            contextMenu.Items.Add(menuItem);
            return contextMenu;
        }

        private void ReportTotalChildMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            var selectedMenu = (MenuItem)sender;
            var totalType = TotalType.None;

            // Names that match no case fall back to None.
            switch (selectedMenu.Name)
            {
                case "Sum":
                    totalType = TotalType.Sum;
                    break;
                case "Count":
                    totalType = TotalType.Count;
                    break;
                case "Text":
                    totalType = TotalType.Text;
                    break;
                case "None":
                    totalType = TotalType.None;
                    break;
                default:
                    totalType = TotalType.None;
                    break;
            }

            SetColumnReportType(totalType, SelectedNode);
        }

        /// <summary>
        /// Replaces selectedNode in its parent with a new node for the chosen total, and updates
        /// the column's Aggregation and Deduct attribute to match. Does nothing when no node is
        /// selected. The node must sit directly under a ReportTreeViewItem, since its parent is
        /// cast to one.
        /// </summary>
        public void SetColumnReportType(TotalType totalType, ReportTreeViewItem selectedNode)
        {
            if (selectedNode == null) return;

            ReportTreeViewItem newNode = null;
            // The same column is passed into the new node, so the changes made to it below are
            // seen through that node.
            var column = selectedNode.ReportColumn;
            switch (totalType)
            {
                case TotalType.Sum:
                    newNode = new ReportTreeViewItem("Sum", "Sum", NodeType.Aggregation, column);
                    column.Aggregation = Aggregation.Sum;

                    //remove deduct property attributes
                    if (column.Attributes.ContainsKey(ColumnAttributes.Deduct))
                        column.Attributes.Remove(ColumnAttributes.Deduct);

                    break;

                case TotalType.Count:
                    newNode = new ReportTreeViewItem("Count", "Count", NodeType.Aggregation, column);
                    column.Aggregation = Aggregation.Count;
                    if (column.Attributes.ContainsKey(ColumnAttributes.Deduct))
                        column.Attributes.Remove(ColumnAttributes.Deduct);
                    break;

                case TotalType.Text:
                    newNode = new ReportTreeViewItem("Text", string.Empty, NodeType.Text, column);
                    column.Aggregation = Aggregation.None;//Text is not a valid Aggregation Enum in Atlas Engine, use this workaround
                    // The Deduct entry starts empty here and is filled with the typed text when
                    // the caption's text box loses focus.
                    column.Attributes[ColumnAttributes.Deduct] = string.Empty; //use Deduct to store the text here
                    AttachTextNodeEvent(newNode);
                    break;

                case TotalType.None:
                    newNode = new ReportTreeViewItem("Aggregation_None", "None", NodeType.Blank, column); 
                    column.Aggregation = Aggregation.None;
                    if (column.Attributes.ContainsKey(ColumnAttributes.Deduct))
                        column.Attributes.Remove(ColumnAttributes.Deduct);
                    break;

                default:
                    break;
            }

            // Same numeric test as in PopulateReportTotal, so the replacement node's menu enables
            // Sum under the same rule.
            var isNumeric = column.ColumnType == ColumnType.Structure || (column.Fields.Count > 0 && column.Fields[0].isNumeric());

            newNode.ContextMenu = ReportTotalChildContextMenu(isNumeric);
            newNode.GotFocus += NodeGotFocus;
            newNode.MouseRightButtonUp += NodeSelected_MouseRightButtonUp;

            // Removing and inserting at the same index keeps the order of the children, which
            // ApplyChanges relies on to pair each child with its saved checkbox state.
            var parent = (ReportTreeViewItem)selectedNode.Parent;
            var idx = parent.Items.IndexOf(selectedNode);
            parent.Items.RemoveAt(idx);
            parent.Items.Insert(idx, newNode);

            // Focusing the new node fires NodeGotFocus, so SelectedNode moves from the removed
            // node to its replacement.
            newNode.Focus();

        }

        //setting the newly selected node 
        private void NodeGotFocus(object sender, RoutedEventArgs e)
        {       
            SelectedNode = (ReportTreeViewItem)sender;
        }

        /// <summary>
        /// A left click opens the text box, and losing focus commits the text.
        /// </summary>
        private void AttachTextNodeEvent(ReportTreeViewItem treeViewItem)
        {

            treeViewItem.MouseLeftButtonUp += TextNodeMouseLeftButtonUp;
            treeViewItem.NodeTextBox.LostFocus += NodeTextBoxLostFocus;

        }
        /// <summary>
        /// Commits a Text node's caption. It writes to SelectedNode, not to the node that owns the
        /// text box, so it relies on that node still being selected. Captions starting with "@" are
        /// looked up as labels through the client for display only, and the untrimmed raw text is
        /// what gets stored. For example, typing "Total" on a column labelled "Amount" shows "Total
        /// (Amount)" and stores "Total".
        /// </summary>
        private void NodeTextBoxLostFocus(Object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;

            string txtToResolve = textBox.Text.Trim();

            if (txtToResolve.StartsWith("@"))
            {
                txtToResolve = _client.GetLabelByLanguage(textBox.Text.Trim(), null);
            }

            SelectedNode.NodeTextBlock.Text = string.Format("{0} ({1})", txtToResolve, SelectedNode.ReportColumn.Label);
            SelectedNode.Text = textBox.Text;
            textBox.Visibility = Visibility.Hidden;
            SelectedNode.NodeTextBlock.Visibility = Visibility.Visible;
            SelectedNode.ReportColumn.Attributes[ColumnAttributes.Deduct] = textBox.Text;
        }

        /// <summary>
        /// Swaps the caption for its text box and focuses the box so typing goes straight in.
        /// </summary>
        private static void TextNodeMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReportTreeViewItem node = (ReportTreeViewItem)sender;
            node.NodeTextBlock.Visibility = Visibility.Hidden;
            node.NodeTextBox.Visibility = Visibility.Visible;
            node.NodeTextBox.Focus();
        }

        /// <summary>
        /// Writes the edited tree back into _reportTotalNode's children, then rebuilds the edit
        /// tree from them. Does nothing when the tree is empty.
        /// </summary>
        private void ApplyChanges()
        {
            if (treeView != null && treeView.Items.Count > 0)
            {
                // Moving focus to the selected item takes it away from any open caption text box,
                // so that box's LostFocus handler stores the text before the tree is read.
                if (treeView.SelectedItem!=null)
                {
                    ((TreeViewItem)treeView.SelectedItem).Focus();
                }
                // Checkbox states are saved by position from the current children before they are
                // cleared; a child without a checkbox counts as checked.
                var withTotal = new bool[_reportTotalNode.Items.Count];
                var i = 0;
                foreach (ReportTreeViewItem node in _reportTotalNode.Items)
                {
                    var isChecked = true;
                    if (node.NodeCheckBox != null)
                    {
                        isChecked = node.NodeCheckBox.IsChecked.Value;
                    }

                    withTotal[i] = isChecked;
                    
                    i++;
                }

                _reportTotalNode.Items.Clear();
                i = 0;

                // Relies on the edited tree having the same children in the same order as
                // _reportTotalNode had, which SetColumnReportType keeps by replacing nodes in
                // place.
                foreach (ReportTreeViewItem node in ((ReportTreeViewItem)treeView.Items[0]).Items)
                {
                    ReportTreeViewItem child;

                    // Only Sum and Count children are given their saved checkbox state; the others
                    // are built without one.
                    if (node.ReportColumn.Aggregation == Aggregation.Sum || node.ReportColumn.Aggregation == Aggregation.Count)
                    {
                        child = new ReportTreeViewItem(node.ImageStr, node.Text, node.ReportNodeType, node.ReportColumn, withTotal[i]);
                    }
                    else
                    {
                        child = new ReportTreeViewItem(node.ImageStr, node.Text, node.ReportNodeType, node.ReportColumn);
                    }

                    // Blank and Text children are hidden in the source node.
                    if (child.ReportNodeType == NodeType.Blank || child.ReportNodeType == NodeType.Text)
                    {
                        child.Visibility = Visibility.Collapsed;
                    }

                    _reportTotalNode.Items.Add(child);
                    i++;
                }

                // Populate Report Total Tree
                PopulateReportTotal(_reportTotalNode);
            }
        }


        /// <summary>
        /// Commits the edits to the level being left before switching, then loads the chosen level
        /// into the tree.
        /// </summary>
        private void lstReportLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyChanges();

            var item = lstReportLevel.SelectedItem as CustomComboBoxItem<ReportTreeViewItem>;

            _reportTotalNode = item.Data;

            // Populate Report Total Tree
            PopulateReportTotal(_reportTotalNode);
        }

        /// <summary>
        /// The buttons do what the context menu does, on whatever SelectedNode holds; when nothing
        /// is selected, nothing happens.
        /// </summary>
        private void cmdSum_Click(object sender, RoutedEventArgs e)
        {
            SetColumnReportType(TotalType.Sum, SelectedNode);
        }
        private void cmdCount_Click(object sender, RoutedEventArgs e)
        {
            SetColumnReportType(TotalType.Count, SelectedNode);
        }
        private void cmdText_Click(object sender, RoutedEventArgs e)
        {
            SetColumnReportType(TotalType.Text, SelectedNode);
        }
        private void cmdNone_Click(object sender, RoutedEventArgs e)
        {
            SetColumnReportType(TotalType.None, SelectedNode);
        }

        private void cmdApplyChanges_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        private void cmdSum_ToolTipOpening(object sender, ToolTipEventArgs e)
        {

        }


    }
}
