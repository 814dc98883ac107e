/*
 * Extends the summary column-selection tree with a cross-tab "Column Basis". One report-detail
 * column is moved under a Column Basis node that sits right after the report detail node, and it
 * is marked as the cross-tab Label column. Numeric detail columns become Value columns. While the
 * basis exists, the ordinary total nodes are hidden and replaced by cross-tab total nodes appended
 * to the tree. These are a subtotal node tied to one group when groups exist, and a report total
 * node; their checkboxes are read back into column CrossTabTotal and Aggregation settings when
 * UpdateControlQuery runs. The group, move and add/remove overrides rebuild or reorder these nodes
 * around the base calls, and adding or removing the basis switches the query between XTB and QBE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon.Type;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
  /// <summary>
  /// Logic for Cross Tab column selection control
  /// </summary>
  public class AtlasUserContentControlCrossTabColumnSelection : AtlasUserContentControlSummaryColumnSelection
  {

    #region Constants and Read Only

    public const string ADD_COLUMN_BASIS = "Add Column Basis";
    public const string REMOVE_COLUMN_BASIS = "Remove Column Basis";

    /// <summary>
    /// Header text and icon key given to the single Column Basis node built by
    /// RefreshContentControl and AddColumnBasis.
    /// </summary>
    public const string COLUMN_BASIS = "Column Basis";
    public const string COLUMN_BASIS_ICON = "ColumnBasis";

    /// <summary>
    /// Prefix for the "per ..." texts on the cross-tab total checkboxes, for example "per Region,
    /// Product" or "per Year".
    /// </summary>
    public const string PER = "per";
    /// <summary>
    /// Text of the last child of the cross-tab report total node when groups exist.
    /// </summary>
    public const string GRAND_TOTAL = "Grand total";

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AtlasUserContentControlCrossTabColumnSelection"/> class.
    /// </summary>
    public AtlasUserContentControlCrossTabColumnSelection()
      : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AtlasUserContentControlCrossTabColumnSelection"/> class.
    /// </summary>
    /// <param name="host">The host.</param>
    public AtlasUserContentControlCrossTabColumnSelection(AtlasUserControlBase host)
      : base(host)
    {
    }

    #endregion

    #region Update the query

    /// <summary>
    /// Pushes the tree's cross-tab state into the query after the base class has applied the
    /// ordinary selections.
    /// </summary>
    protected override void UpdateControlQuery(Query query)
    {
      base.UpdateControlQuery(query);
      // An empty tree has no nodes to read, so the query is left as the base class set it.
      if (!treeView.Items.Count.Equals(0))
      {
        // The first column flagged as cross-tab Label is taken as the column basis; its presence
        // decides which branch runs.
        Column columnBasisColumn = query.Columns.FirstOrDefault(column => column.CrossTab.Equals(Column.CrossTabColumnType.Label));
        if (columnBasisColumn != null)
        {
          #region Update all other columns to be crosstab

          // Only AX-field columns whose first field is numeric and has no related data source
          // qualify; every other detail column keeps its CrossTab value.
          foreach (ReportTreeViewItem columnBasisChildItem in ReportDetailNode.Items)
          {
            Column reportColumn = columnBasisChildItem.ReportColumn;
            if (reportColumn.ColumnType == ColumnType.AXField && 
                reportColumn.Fields[0].isNumeric() && reportColumn.Fields[0].RelatedDataSourceName == null)
            {
              // Marking these as Value columns is what lets RefreshContentControl rebuild the
              // Column Basis node. It only rebuilds when both a Label and a Value
              // column exist.
              reportColumn.CrossTab = Column.CrossTabColumnType.Value;
            }
          }

          #endregion

          #region Remove group by on Crosstab column and update cross tab totals

          // The basis column becomes a grouping axis, so its first field is forced to Group before
          // the total checkboxes set aggregation on the other columns.
          columnBasisColumn.Fields[0].Aggregation = Aggregation.Group;
          UpdateQueryWithCrossTabTotals();

          #endregion
        }
        else if (ReportDetailNode != null)
        {
          #region Update crosstab values to non-crossTab

          // Without a Label column no detail column may stay marked as Value or Label, so every
          // detail child is reset to None.
          foreach (ReportTreeViewItem child in ReportDetailNode.Items)
          {
            child.ReportColumn.CrossTab = Column.CrossTabColumnType.None;
          }

          #endregion
        }
      }
    }

    /// <summary>
    /// Reads the checkboxes of the cross-tab total nodes and writes them to the columns. The branch
    /// taken must match the layout GenerateCrossTabTotals built for the same group count.
    /// </summary>
    private void UpdateQueryWithCrossTabTotals()
    {
      // Layouts by group count: 0 groups, the report total holds the two-checkbox pairs directly;
      // 1 group, it holds only the Grand total node; 2 or more groups, it holds one "per group"
      // node for each extra group, followed by Grand total.
      int groupCount = GroupCount();
      List<ReportTreeViewItem> numericColumns = GetNumericColumnsFromChildren(ReportDetailNode, true);

      foreach (ReportTreeViewItem node in treeView.Items)
      {
        switch (node.ReportNodeType)
        {
          // Only the top-level cross-tab nodes are examined; the hidden ordinary total nodes fall
          // through to default.
          case NodeType.CrossTabReportTotal:
            if (groupCount == 0)
            {
              ExtractTotals(numericColumns, node, false);
            }
            else if (groupCount == 1)
            {
              // With exactly one group, Items[0] is the Grand total node created by
              // GenerateGrandTotalNode, and its checkbox decides Sum versus Group for all numeric
              // columns.
              bool grandTotal = ((ReportTreeViewItem)node.Items[0]).NodeCheckBox.IsChecked.Value;
              ExtractGrandTotal(numericColumns, grandTotal);
            }
            else
            {
              ExtractGroupTotalsFromReportTotal(numericColumns, node);
            }
            break;
          // The subtotal node always uses the pair layout, so its checkboxes go to the group-level
          // columns (groupTotal true).
          case NodeType.CrossTabReportGroupTotal:
            ExtractTotals(numericColumns, node, true);
            break;
          default:
            break;
        }
      }
    }

    /// <summary>
    /// Extract both the regular total and aggregate total.
    /// </summary>
    /// <param name="numericColumns">The numeric columns.</param>
    /// <param name="parentNode">The parent node.</param>
    /// <param name="groupTotal">if set to <c>true</c> [group total].</param>
    private static void ExtractTotals(List<ReportTreeViewItem> numericColumns, ReportTreeViewItem parentNode, bool groupTotal)
    {
      // Matches AttachCrossTabTotalNodes. With one numeric column the pair hangs directly under
      // parentNode. With several, each child of parentNode is a per-column node holding its own
      // pair. With none, nothing was attached and nothing is read.
      if (numericColumns.Count == 1)
      {
        ExtractCrossTabTotal(parentNode, groupTotal);
      }
      else if (numericColumns.Count > 1)
      {
        foreach (ReportTreeViewItem child in parentNode.Items)
        {
          ExtractCrossTabTotal(child, groupTotal);
        }
      }
    }

    /// <summary>
    /// Walks down to the innermost pair and applies its two checkboxes. Items[0] is the "per
    /// non-numeric columns" checkbox and Items[1] is the "per column basis" checkbox.
    /// </summary>
    private static void ExtractCrossTabTotal(ReportTreeViewItem parentTotalNode, bool groupTotal)
    {
      // inner turns true when any child has children of its own; the pair is only read at a level
      // whose children are all leaves.
      bool inner = false;
      foreach (ReportTreeViewItem node in parentTotalNode.Items)
      {
        if (node.Items.Count > 0)
        {
          ExtractCrossTabTotal(node, groupTotal);
          inner = true;
        }
      }
      
      // Inner most switch
      if (!inner)
      {
        // Items[1] carries the column used for the per-basis total; for a subtotal node that is
        // the group's column rather than the detail column.
        Column reportTotalColumn = ((ReportTreeViewItem) parentTotalNode.Items[1]).ReportColumn;
        bool reportTotal = ((ReportTreeViewItem) parentTotalNode.Items[0]).NodeCheckBox.IsChecked.Value;
        // For a subtotal the row total flag goes on the detail column bound to Items[0]; for the
        // report total both checkboxes are bound to the same detail column, so Items[1]'s column
        // receives it.
        if (groupTotal)
        {
          ((ReportTreeViewItem) parentTotalNode.Items[0]).ReportColumn.CrossTabTotal = reportTotal;
        }
        else
        {
          reportTotalColumn.CrossTabTotal = reportTotal;
        }
        

        // The per-basis checkbox chooses ValueField (checked) or Group (unchecked) aggregation on
        // that same column.
        bool sum = ((ReportTreeViewItem)parentTotalNode.Items[1]).NodeCheckBox.IsChecked.Value;
        SetColumnAggregation(reportTotalColumn, sum);
      }
    }

    #region Group Totals

    /// <summary>
    /// Handles the report total when two or more groups exist. Every child but the last is a "per
    /// group" node, and the last is Grand total.
    /// </summary>
    private void ExtractGroupTotalsFromReportTotal(List<ReportTreeViewItem> numericColumns, ReportTreeViewItem parentTotalNode)
    {
      int count = 0;
      foreach (ReportTreeViewItem item in parentTotalNode.Items)
      {
        bool sum = item.NodeCheckBox.IsChecked.Value;
        // Children before the last one are matched by position to the children of the node
        // returned by GetReportTotalNode, whose group column's footer columns get the aggregation.
        if (count < parentTotalNode.Items.Count - 1)
        {
          ReportTreeViewItem currentGroupNode = (ReportTreeViewItem)GetReportTotalNode().Items[count];

          foreach (Column footerColumn in currentGroupNode.ReportGroupItem.ReportColumn.FooterColumns)
          {
            // Numeric AX fields with no related data source and DETAILTOTALS footer columns are
            // changed; other footer columns are left alone.
            if ((footerColumn.ColumnType.Equals(ColumnType.AXField) && footerColumn.Fields[0].isNumeric() && footerColumn.Fields[0].RelatedDataSourceName == null)
                 || footerColumn.ColumnType.Equals(ColumnType.DETAILTOTALS))
            {
              SetColumnAggregation(footerColumn, sum);
            }
          }
        }
        else
        {
          // The last child is always the Grand total node, so its checkbox applies to the
          // report-detail numeric columns.
          ExtractGrandTotal(numericColumns, sum);
        }

        count++;
      }
    }

    #endregion

    /// <summary>
    /// Maps a checkbox to an aggregation: true gives ValueField, false (including an unchecked box)
    /// gives Group.
    /// </summary>
    private static void SetColumnAggregation(Column column, bool sum)
    {
      if (sum)
      {
        column.Aggregation = Aggregation.ValueField;
      }
      else
      {
        column.Aggregation = Aggregation.Group;
      }
    }

    /// <summary>
    /// Applies one Grand total checkbox to every qualifying numeric detail column. Nodes whose
    /// column fails the numeric AX-field test are skipped.
    /// </summary>
    private static void ExtractGrandTotal(List<ReportTreeViewItem> numericColumns, bool sum)
    {
      foreach (ReportTreeViewItem numericNode in numericColumns)
      {
        Column column = numericNode.ReportColumn;
        if (column.ColumnType == ColumnType.AXField && column.Fields[0].isNumeric() && column.Fields[0].RelatedDataSourceName == null)
        {
          SetColumnAggregation(column, sum);
        }
      }
    }


    #endregion

    #region Refresh control with query

    /// <summary>
    /// Rebuilds the Column Basis node from a loaded query. This happens only when the query holds
    /// both a Label and a Value cross-tab column, the pair UpdateControlQuery writes.
    /// </summary>
    protected override void RefreshContentControl(Query query)
    {
      base.RefreshContentControl(query);
      if (_query != null && _query.HasCrossTabColumn(Column.CrossTabColumnType.Label) && _query.HasCrossTabColumn(Column.CrossTabColumnType.Value))
      {
        ReportTreeViewItem columnBasis = new ReportTreeViewItem(COLUMN_BASIS_ICON, COLUMN_BASIS, NodeType.ColumnBasis);
        AttachEvents(columnBasis, null, null, null);

        // Only the first Label column found becomes the basis child.
        foreach (ReportTreeViewItem reportDetailChild in ReportDetailNode.Items)
        {
          if (reportDetailChild.ReportColumn.CrossTab == Column.CrossTabColumnType.Label)
          {
            ReportTreeViewItem columnBasisChild = new ReportTreeViewItem(reportDetailChild.ImageStr, reportDetailChild.Text, NodeType.ColumnBasisChild);
            AttachEvents(columnBasisChild, null, reportDetailChild.ReportColumn, reportDetailChild.Ds);
            columnBasis.Items.Add(columnBasisChild);
            
            // totals are not updated here, since the base refresh is expected to have produced the
            // detail totals already; the child is then dropped from the detail node.
            RemoveColumnBasisFromReportDetail(ReportDetailNode, reportDetailChild, false);
            GenerateCrossTabTotals(columnBasisChild);
            // The loop must stop here because the current item was just removed from the
            // collection being enumerated.
            break;
          }
        }

        // Inserting at the index after the report detail keeps the layout AddColumnBasis relies
        // on, where the basis node follows the detail node directly.
        int indexOfReportDetail = treeView.Items.IndexOf(ReportDetailNode);
        treeView.Items.Insert(indexOfReportDetail + 1, columnBasis);
      }
    }
        
    #endregion

    #region Add Column Basis

    /// <summary>
    /// Extends the base context menu of a selected detail column with the Add Column Basis command.
    /// </summary>
    protected override ContextMenu ColumnSelectedContextMenu(Column reportColumn, string nodeLabel, bool managedColumn)
    {
      ContextMenu columnSelectedContextMenu = base.ColumnSelectedContextMenu(reportColumn, nodeLabel, managedColumn);
      if (reportColumn != null && !managedColumn && reportColumn.Fields.Count > 0)
      {
        FieldOutputField field = reportColumn.Fields[0];
        // Numeric fields of type "Real" cannot become a column basis; any other field type gets
        // the separator and the command.
        if (!(field.isNumeric() && field.Type.Equals("Real")))
        {
          Separator separator = new Separator();
          columnSelectedContextMenu.Items.Add(separator);

          MenuItem addColumnBasisMenuItem = new MenuItem();
          addColumnBasisMenuItem.Command = AtlasUserContentControlReportColumnSelection.AddColumnBasisCmd.Command;
          columnSelectedContextMenu.Items.Add(addColumnBasisMenuItem);
        }
      }
      return columnSelectedContextMenu;
    }

    /// <summary>
    /// Moves the selected detail column into a new Column Basis node and builds the cross-tab
    /// totals. The node directly after the report detail node shows whether a basis already exists;
    /// if it does, nothing happens.
    /// </summary>
    public void AddColumnBasis()
    {
      ReportTreeViewItem reportDetailNode = ReportDetailNode;
      int indexOfReportDetail = treeView.Items.IndexOf(reportDetailNode);
      // Assumes an item exists after the report detail node.
      ReportTreeViewItem columnBasis = (ReportTreeViewItem)treeView.Items[indexOfReportDetail + 1];
      if (columnBasis.ReportNodeType != NodeType.ColumnBasis)
      {
        columnBasis = new ReportTreeViewItem(COLUMN_BASIS_ICON, COLUMN_BASIS, NodeType.ColumnBasis);
        AttachEvents(columnBasis, null, null, null);
        treeView.Items.Insert(indexOfReportDetail + 1, columnBasis);

        // The child shows the column's visible label as resolved through the host's client, not
        // the tree node's own text.
        string properLabel = AtlasQueryHelper.GetVisibleColumnLabel(SelectedNode.ReportColumn, _host.Client);
        ReportTreeViewItem columnBasisChild = new ReportTreeViewItem(SelectedNode.ImageStr, properLabel, NodeType.ColumnBasisChild);
        columnBasis.Items.Add(columnBasisChild);
        // AttachEvents stores the column and data source on the child, so it must run before the
        // next line reads columnBasisChild.ReportColumn.
        AttachEvents(columnBasisChild, null, SelectedNode.ReportColumn, SelectedNode.Ds);

        columnBasisChild.ReportColumn.CrossTab = Column.CrossTabColumnType.Label;

        // Passing true also removes the column's entries at the same index from the report total
        // and every group total.
        RemoveColumnBasisFromReportDetail(reportDetailNode, SelectedNode, true);
        // Totals are generated after the removal, so the basis column is no longer counted among
        // the detail's numeric or non-numeric columns.
        GenerateCrossTabTotals(columnBasisChild);
        ReorderNumericNodes();
        if (columnBasisChild.ReportColumn != null && columnBasisChild.ReportColumn.Fields.Count > 0)
        {
          // Date and DateTime bases get no data rounding; other types keep their current rounding.
          switch (columnBasisChild.ReportColumn.Fields[0].Type)
          {
            case "Date":
            case "DateTime":
              columnBasisChild.ReportColumn.DataRounding = AtlasCommon.Type.Column.DataRoundingType.None;
              break;
            default:
              break;
          }
          columnBasisChild.ReportColumn.Fields[0].Aggregation = Aggregation.Group;
        }

        // A non-cross-tab query is transformed to XTB. A query that is already XTB or XTBUpload
        // only needs its icons refreshed.
        if (_host.QueryType != QueryType.XTB && _host.QueryType != QueryType.XTBUpload)
        {
          PerformQueryTransformation(QueryType.XTB);
        }
        else
        {
          UpdateTreeViewIcons();
        }
      }
    }

    /// <summary>
    /// Generates the totals from the two columns.
    /// Updates the reportTotalNode and group from the first group totals
    /// if there are groups.
    /// </summary>
    /// <param name="columnBasis">The north-sided legend.</param>
    private void GenerateCrossTabTotals(ReportTreeViewItem columnBasis)
    {
      // get numeric nodes to total
      List<ReportTreeViewItem> numericNodeList = GetNumericColumnsFromChildren(ReportDetailNode, true);

      // generate report total
      ReportTreeViewItem reportTotalNode = new ReportTreeViewItem("Sum", REPORT_TOTAL_HEADER, NodeType.CrossTabReportTotal);
      // The result depends on GroupCount: with groups, a subtotal node for one group plus a report
      // total made of per-group nodes and Grand total; without groups, a report total holding the
      // checkbox pairs directly.
      int groupCount = GroupCount();

      if (groupCount > 0)
      {
        // generate group total
        ReportTreeViewItem firstGroup = GetReportGroupTotalNode();
        // For a group named Region, the subtotal text is REPORT_SUB_TOTAL_HEADER followed by ":
        // Region".
        ReportTreeViewItem groupTotalNode = new ReportTreeViewItem("Sum", String.Format("{0}{1} {2}",REPORT_SUB_TOTAL_HEADER, ":", firstGroup.ReportGroupItem.ReportColumn.Label), NodeType.CrossTabReportGroupTotal);
        AttachCrossTabTotalNodes(numericNodeList, groupTotalNode, columnBasis);
        // The subtotal node is appended before the report total node, so in the tree it comes
        // first.
        treeView.Items.Add(groupTotalNode);

        if (groupCount > 1)
        {
          List<ReportTreeViewItem> groupTotals = GetReportGroupTotals();
          // The group that owns the subtotal node is taken out, so only the remaining groups get
          // "per group" nodes.
          groupTotals.Remove(firstGroup);

          foreach (ReportTreeViewItem group in groupTotals)
          {
            ReportTreeViewItem child = GenerateCrossTabGroupTotalNode(group);
            reportTotalNode.Items.Add(child);
          }
        }

        // Grand total is always added last; ExtractGroupTotalsFromReportTotal and GroupBy depend
        // on that position.
        ReportTreeViewItem child2 = GenerateGrandTotalNode(numericNodeList);
        reportTotalNode.Items.Add(child2);
      }
      else
      {
        AttachCrossTabTotalNodes(numericNodeList, reportTotalNode, columnBasis);
      }

      treeView.Items.Add(reportTotalNode);
      // While cross-tab totals exist, the ordinary report total and first group total are hidden.
      TriggerNonCrossTabTotalsVisibility(Visibility.Collapsed);
    }

    /// <summary>
    /// Shows or hides the ordinary totals that the cross-tab nodes replace.
    /// </summary>
    private void TriggerNonCrossTabTotalsVisibility(Visibility visibility)
    {
      ReportTreeViewItem reportTotal = GetReportTotalNode();
      reportTotal.Visibility = visibility;
      // Children are toggled only when the found node is of type ReportTotal; otherwise only the
      // node itself changes.
      if (reportTotal.ReportNodeType == NodeType.ReportTotal)
      {
        foreach (ReportTreeViewItem child in reportTotal.Items)
        {
          child.Visibility = visibility;
        }
      }
      if (GroupCount() > 0)
      {
        ReportTreeViewItem firstGroupTotal = GetReportGroupTotalNode();
        firstGroupTotal.Visibility = visibility;
      }
    }

    private static ReportTreeViewItem GenerateCrossTabGroupTotalNode(ReportTreeViewItem groupTotalNode)
    {
      // Takes the group's first numeric column. Without one the node has no column and is
      // unchecked.
      List<ReportTreeViewItem> numericNodeList = GetNumericColumnsFromChildren(groupTotalNode, true);
      Column column = numericNodeList.Count > 0 ? numericNodeList[0].ReportColumn : null;
      // The text is set through an object initializer, so a group named Region shows "per Region".
      return new ReportTreeViewItem("Sum", "Sum", NodeType.Aggregation, column, column != null && column.Aggregation == Aggregation.ValueField)
               {
                 NodeTextBlock =
                     {
                       Text = string.Format("{0} {1}", PER, groupTotalNode.ReportGroupItem.ReportColumn.Label)
                     }
               };
    }

    private static ReportTreeViewItem GenerateGrandTotalNode(List<ReportTreeViewItem> numericNodeList)
    {
      // With an empty numericNodeList the node has no column and is unchecked. Otherwise the
      // checkbox reflects whether the first numeric column is already summed.
      Column column = numericNodeList.Count > 0 ? numericNodeList[0].ReportColumn : null;
      return new ReportTreeViewItem("Sum", "Sum", NodeType.Aggregation, column, column != null && column.Aggregation == Aggregation.ValueField)
      {
        NodeTextBlock =
                  {
                    Text = GRAND_TOTAL
                  }
      };
    }

    /// <summary>
    /// Adds the checkbox pairs to a total node. Each pair is a "per non-numeric columns" checkbox
    /// bound to the detail column and checked from CrossTabTotal, followed by a "per column basis"
    /// checkbox checked when its column's aggregation is ValueField.
    /// </summary>
    private void AttachCrossTabTotalNodes(List<ReportTreeViewItem> numericNodeList, ReportTreeViewItem nodeToAttach, ReportTreeViewItem columnBasis)
    {
      bool groupTotal = nodeToAttach.ReportNodeType == NodeType.CrossTabReportGroupTotal;
      if (numericNodeList.Count == 1)
      {
        // button for the normal total
        ReportTreeViewItem totalChild = new ReportTreeViewItem("Sum", "Sum", NodeType.Aggregation, numericNodeList[0].ReportColumn, numericNodeList[0].ReportColumn.CrossTabTotal);
        totalChild.NodeTextBlock.Text = string.Format("{0} {1}", PER, ExtractNonNumericColumnsLabel());
        nodeToAttach.Items.Add(totalChild);

        Column column;
        // A subtotal pair binds its second checkbox to the first numeric column of the node
        // returned by GetReportGroupTotalNode, so it needs at least one such column.
        if (groupTotal)
        {
          column = GetNumericColumnsFromChildren(GetReportGroupTotalNode(), true)[0].ReportColumn;
        }
        else
        {
          column = numericNodeList[0].ReportColumn;
        }
        totalChild = new ReportTreeViewItem("Sum", "Sum", NodeType.Aggregation, column, column.Aggregation == Aggregation.ValueField);
        totalChild.NodeTextBlock.Text = string.Format("{0} {1}", PER, columnBasis.ReportColumn.Label);
        nodeToAttach.Items.Add(totalChild);
      }
      else if (numericNodeList.Count > 1)
      {
        // With several numeric columns each one gets an intermediate node, and the same
        // two-checkbox pair goes under it, in the same order as the single-column case.
        string nonNumericFieldsLabel = ExtractNonNumericColumnsLabel();
        int countCrossTab = 0;
        // for each numeric column, attach node twice, first for nonNumericFields, then for crosstab column
        foreach (ReportTreeViewItem node in numericNodeList)
        {
          ReportTreeViewItem totalChild = new ReportTreeViewItem("Sum", "Sum", NodeType.Aggregation, node.ReportColumn);
          nodeToAttach.Items.Add(totalChild);
            
          ReportTreeViewItem child = new ReportTreeViewItem("Sum", "Sum", NodeType.Aggregation, node.ReportColumn, node.ReportColumn.CrossTabTotal);
          child.NodeTextBlock.Text = string.Format("{0} {1}", PER, nonNumericFieldsLabel);
          totalChild.Items.Add(child);

          Column column;
          if (groupTotal)
          {
            // countCrossTab indexes that group's numeric columns in step with the detail list, so
            // both lists must have the same order and length.
            column = GetNumericColumnsFromChildren(GetReportGroupTotalNode(), true)[countCrossTab].ReportColumn;
          }
          else
          {
            column = node.ReportColumn;
          }
          child = new ReportTreeViewItem("Sum", "Sum", NodeType.Aggregation, column, column.Aggregation == Aggregation.ValueField);
          totalChild.Items.Add(child);
          child.NodeTextBlock.Text = string.Format("{0} {1}", PER, columnBasis.ReportColumn.Label);

          countCrossTab++;
        }
      }
    }

    /// <summary>
    /// Joins the labels of the detail's non-numeric AX-field columns with ", ", for example
    /// "Region, Product". It returns an empty string when there are none.
    /// </summary>
    private string ExtractNonNumericColumnsLabel()
    {
      List<ReportTreeViewItem> nonNumericNodes = new List<ReportTreeViewItem>();
      foreach (ReportTreeViewItem item in ReportDetailNode.Items)
      {
        if (item.ReportColumn != null && item.ReportColumn.Fields.Count > 0 && item.ReportColumn.ColumnType == ColumnType.AXField)
        {
          // A column counts as non-numeric unless its first field is numeric with no related data
          // source, so a numeric field from a related source is listed here.
          if (!(item.ReportColumn.Fields[0].isNumeric() && item.ReportColumn.Fields[0].RelatedDataSourceName==null))
          {
            nonNumericNodes.Add(item);
          }
        }
      }

      StringBuilder result = new StringBuilder();
      int i = 0;
      foreach (ReportTreeViewItem item in nonNumericNodes)
      {
        result.Append(item.ReportColumn.Label);
        // The separator is appended after every label except the last.
        if (i < nonNumericNodes.Count - 1)
        {
          result.Append(", ");
        }
        i++;
      }
      return result.ToString();
    }

    #endregion

    #region Remove Column Basis

    /// <summary>
    /// Removes a child from the detail node and, when asked, removes the matching total entries as
    /// well. This relies on the report total and each group total listing their children in the
    /// same order as the detail node.
    /// </summary>
    private void RemoveColumnBasisFromReportDetail(ReportTreeViewItem reportDetailNode, ReportTreeViewItem reportDetailChild, bool updateTotals)
    {
      int indexOfColumnInDetail = reportDetailNode.Items.IndexOf(reportDetailChild);
      reportDetailNode.Items.Remove(reportDetailChild);

      // The index is taken before the removal; a child that was not in the detail (-1) leaves the
      // totals untouched.
      if (updateTotals && indexOfColumnInDetail >= 0)
      {
        ReportTreeViewItem reportTotal = reportDetailNode.ReportTotalItem;
        // The report total entry is fetched before the group totals change, then removed by
        // reference.
        ReportTreeViewItem reportTotalChildColumn = (ReportTreeViewItem)reportTotal.Items[indexOfColumnInDetail];
        foreach (ReportTreeViewItem reportGroupTotal in GetReportGroupTotals())
        {
          reportGroupTotal.Items.RemoveAt(indexOfColumnInDetail);
        }
        reportTotal.Items.Remove(reportTotalChildColumn);
      }
    }

    #endregion

    #region Attach Events

    /// <summary>
    /// Adds the cross-tab node types on top of the base wiring. The basis node opens expanded with
    /// the basis menu, and its child stores the column and data source used later by the totals and
    /// menu handlers.
    /// </summary>
    protected override void AttachEvents(ReportTreeViewItem item, string itemLabel, Column reportColumn, DataSource dataSource)
    {
      base.AttachEvents(item, itemLabel, reportColumn, dataSource);

      switch (item.ReportNodeType)
      {
        case NodeType.ColumnBasis:
          item.IsExpanded = true;
          item.ContextMenu = ColumnBasisContextMenu();
          item.MouseRightButtonDown += (AtlasUserContentControlReportColumnSelection.Node_MouseRightButtonDown);
          break;
        case NodeType.ColumnBasisChild:
          item.ReportColumn = reportColumn;
          item.Ds = dataSource;
          item.ContextMenu = ColumnBasisChildContextMenu();
          item.MouseRightButtonDown += (AtlasUserContentControlReportColumnSelection.Node_MouseRightButtonDown);
          break;
        default:
          break;
      }
    }

    #endregion

    #region ContextMenus

    /// <summary>
    /// The basis node's menu offers moving the column back to the report detail or dropping it.
    /// </summary>
    private ContextMenu ColumnBasisContextMenu()
    {
      ContextMenu result = new ContextMenu();

      MenuItem menuItem = new MenuItem();
      menuItem.Header = MOVE_FIELDS_TO_REPORT_DETAIL;
      menuItem.Click += MoveColumnBasisToReportDetail_Clicked;
      result.Items.Add(menuItem);

      menuItem = new MenuItem();
      menuItem.Header = REMOVE_COLUMN_BASIS;
      menuItem.Click += RemoveColumnBasis_Clicked;
      result.Items.Add(menuItem);
      return result;
    }

    /// <summary>
    /// The basis child's menu only offers the shared column-properties command.
    /// </summary>
    private static ContextMenu ColumnBasisChildContextMenu()
    {
      ContextMenu result = new ContextMenu();

      MenuItem menuItem = new MenuItem();
      menuItem.Command =  AtlasUserContentControlReportColumnSelection.ColumnPropertiesCmd.Command;
      result.Items.Add(menuItem);

      return result;
    }
    
    #endregion

    #region MenuClicks

    /// <summary>
    /// Drops the basis without returning its column to the detail. It clears the Label flag,
    /// removes the node and the cross-tab totals, and transforms the query back to QBE.
    /// </summary>
    private void RemoveColumnBasis_Clicked(object sender, RoutedEventArgs e)
    {
      Column column = ((ReportTreeViewItem)SelectedNode.Items[0]).ReportColumn;
      if (column != null)
      {
        column.CrossTab = Column.CrossTabColumnType.None;
      }
      treeView.Items.Remove(SelectedNode);
      RemoveCrossTabTotals();
      PerformQueryTransformation(QueryType.QBE);
    }

    /// <summary>
    /// Returns the basis column to the report detail and leaves cross-tab mode.
    /// </summary>
    private void MoveColumnBasisToReportDetail_Clicked(object sender, RoutedEventArgs e)
    {
      ReportTreeViewItem columnBasis = SelectedNode;
      treeView.Items.Remove(columnBasis);

      //Store key values of column to move back to report detail
      List<string> reportDetailKeys = new List<string>();
      // DETAILTOTALS children are skipped; the keys collected here prevent adding a column that
      // the detail already holds.
      foreach (ReportTreeViewItem reportDetailChild in ReportDetailNode.Items)
      {
        if (!(reportDetailChild.ReportColumn.ColumnType == ColumnType.DETAILTOTALS))
        {
          reportDetailKeys.Add(reportDetailChild.ReportColumn.Fields[0].Key);
        }
      }

      // The basis node has exactly one child, built by AddColumnBasis or RefreshContentControl.
      ReportTreeViewItem columnBasisChild = (ReportTreeViewItem)columnBasis.Items[0];
      Column column = columnBasisChild.ReportColumn;
      if (column != null && column.Fields.Count > 0 && !reportDetailKeys.Contains(column.Fields[0].Key))
      {
        column.CrossTab = Column.CrossTabColumnType.None;
        ReportDetailNode.Items.Add(GenerateReportDetailOrGroupChild(column, columnBasisChild.Ds));
        column.DataRounding = Column.DataRoundingType.None;
      }

      // The ordinary totals are updated for the column before the cross-tab totals are removed and
      // the ordinary ones shown again.
      UpdateTotals(column, ReportDetailNode.ReportTotalItem, GetReportGroupTotals());
      RemoveCrossTabTotals();

      PerformQueryTransformation(QueryType.QBE);
    }

    /// <summary>
    /// Removes the cross-tab subtotal node (when groups exist) and the cross-tab report total node,
    /// then shows the ordinary totals again.
    /// </summary>
    private void RemoveCrossTabTotals()
    {
      if (GroupCount() > 0)
      {
        treeView.Items.Remove(GetCrossTabReportGroupTotalNode());
      }
      treeView.Items.Remove(GetCrossTabReportTotalNode());
      TriggerNonCrossTabTotalsVisibility(Visibility.Visible);
      UpdateTreeViewIcons();
    }

    /// <summary>
    /// Scans every top-level node and keeps the last match, or returns null when there is none.
    /// </summary>
    private ReportTreeViewItem GetCrossTabReportTotalNode()
    {
      ReportTreeViewItem result = null;
      foreach (ReportTreeViewItem item in treeView.Items)
      {
        if (item.ReportNodeType == NodeType.CrossTabReportTotal)
        {
          result = item;
        }
      }
      return result;
    }

    private ReportTreeViewItem GetCrossTabReportGroupTotalNode()
    {
      ReportTreeViewItem result = null;
      foreach (ReportTreeViewItem item in treeView.Items)
      {
        if (item.ReportNodeType == NodeType.CrossTabReportGroupTotal)
        {
          result = item;
        }
      }
      return result;
    }

    #endregion

    #region MoveGroup

    /// <summary>
    /// Reorders the cross-tab totals before the base class moves the group, so groupByNodes still
    /// holds the order from before the move. The last group in that list owns the subtotal node.
    /// Report total children list the other groups in reverse order, then Grand total: with groups
    /// A, B, C the children are per B, per A, Grand total.
    /// </summary>
    public override void MoveGroup(bool moveUp, ReportTreeViewItem nodeToMove)
    {
      if (GetColumnBasisNode() != null)
      {
        List<ReportTreeViewItem> groupByNodes = GetReportGroupNodes();
        ReportTreeViewItem crossTabReportTotal = GetCrossTabReportTotalNode();
        if (moveUp)
        {
          if (CanMoveUp(nodeToMove))
          {
            // Moving the last group up swaps it with the second last, which then owns the subtotal
            // node, so that node must be rebuilt.
            if (groupByNodes.IndexOf(nodeToMove) == groupByNodes.Count - 1)
            {
              //need to switch the group totals items in crosstabtotal
              ReplaceCrossTabSubTotalNode(crossTabReportTotal, groupByNodes[groupByNodes.Count - 1], groupByNodes[groupByNodes.Count - 2]);
            }
            else
            {
              MoveGroupTotal(crossTabReportTotal, groupByNodes, true);
            }
          }
        }
        else if (CanMoveDown(nodeToMove))
        {
          // Moving the second-last group down makes it the last one, so the subtotal node changes
          // owner here too.
          if (groupByNodes.IndexOf(nodeToMove) == groupByNodes.Count - 2)
          {
            // need to switch the group totals items in crosstabtotal
            ReplaceCrossTabSubTotalNode(crossTabReportTotal, groupByNodes[groupByNodes.Count - 1], groupByNodes[groupByNodes.Count - 2]);
          }
          else
          {
            MoveGroupTotal(crossTabReportTotal, groupByNodes, false);
          }
        }
      }

      base.MoveGroup(moveUp, nodeToMove);
    }

    /// <summary>
    /// Rebuilds the subtotal node for the group that becomes last and turns the old owner into a
    /// "per group" node. The new node goes back at the subtotal's old tree index.
    /// </summary>
    private void ReplaceCrossTabSubTotalNode(ReportTreeViewItem crossTabReportTotal, ReportTreeViewItem groupOfPrevSubTotal, ReportTreeViewItem groupOfNewSubTotal)
    {
      ReportTreeViewItem crossTabReportGroupTotal = GetCrossTabReportGroupTotalNode();
      int indexOfsubTotal = treeView.Items.IndexOf(crossTabReportGroupTotal);
      treeView.Items.Remove(crossTabReportGroupTotal);
      // Child 0 of the report total is the "per group" node of the group that now takes over the
      // subtotal.
      crossTabReportTotal.Items.RemoveAt(0);

      crossTabReportGroupTotal = new ReportTreeViewItem("Sum", string.Format("{0}{1} {2}", REPORT_SUB_TOTAL_HEADER, ":", groupOfNewSubTotal.ReportColumn.Label), NodeType.CrossTabReportGroupTotal);
      AttachCrossTabTotalNodes(GetNumericColumnsFromChildren(ReportDetailNode, true), crossTabReportGroupTotal, (ReportTreeViewItem) GetColumnBasisNode().Items[0]);
      treeView.Items.Insert(indexOfsubTotal, crossTabReportGroupTotal);

      // The group that gave up the subtotal takes the front slot, matching the reverse order of
      // the report total's children.
      crossTabReportTotal.Items.Insert(0, GenerateCrossTabGroupTotalNode(groupOfPrevSubTotal.ReportGroupTotalItem));
    }

    /// <summary>
    /// Moves one "per group" node by one step. The children are reversed so that Grand total comes
    /// first and the node for group i sits at index i + 1.
    /// </summary>
    private void MoveGroupTotal(ReportTreeViewItem crossTabReportTotal, List<ReportTreeViewItem> groupByNodes, bool moveUp)
    {
      List<ReportTreeViewItem> crossTabReportTotalChildren = new List<ReportTreeViewItem>();
      foreach (ReportTreeViewItem item in crossTabReportTotal.Items)
      {
        crossTabReportTotalChildren.Add(item);
      }
      crossTabReportTotalChildren.Reverse();

      // The moving group is found through SelectedNode. With groups A, B, C, moving A down gives
      // reversed [Grand, per A, per B] and index 1; the node moves to 2, and reversing back gives
      // per A, per B, Grand total.
      int indexOfGroupBy = groupByNodes.IndexOf(SelectedNode) + 1;
      ReportTreeViewItem nodeToMove = crossTabReportTotalChildren[indexOfGroupBy];
      crossTabReportTotalChildren.Remove(nodeToMove);
      if (moveUp)
      {
        crossTabReportTotalChildren.Insert(indexOfGroupBy - 1, nodeToMove);
      }
      else
      {
        crossTabReportTotalChildren.Insert(indexOfGroupBy + 1, nodeToMove);
      }
  
      crossTabReportTotalChildren.Reverse();
      // The ItemCollection is cleared and refilled because the reordering is done on a copied
      // list.
      crossTabReportTotal.Items.Clear();
      foreach (ReportTreeViewItem child in crossTabReportTotalChildren)
      {
        crossTabReportTotal.Items.Add(child);
      }
    }

    #endregion

    #region GroupBy

    /// <summary>
    /// After the base class adds a group, the cross-tab totals are reshaped for the new group
    /// count.
    /// </summary>
    public override void GroupBy(bool removeField)
    {
      base.GroupBy(removeField);

      if (GetColumnBasisNode() != null)
      {
        int groupCount = GroupCount();
        // With exactly one group the report total switches from checkbox pairs to Grand total
        // only, and a new subtotal node is inserted just before it for that group.
        if (groupCount == 1)
        {
          List<ReportTreeViewItem> reportDetailNumericColumns = GetNumericColumnsFromChildren(ReportDetailNode, true);
          ReportTreeViewItem firstGroup = new ReportTreeViewItem("Sum", string.Format("{0}{1} {2}", REPORT_SUB_TOTAL_HEADER, ":", GetReportGroupTotalNode().ReportGroupItem.ReportColumn.Label), NodeType.CrossTabReportGroupTotal);
          AttachCrossTabTotalNodes(reportDetailNumericColumns, firstGroup, (ReportTreeViewItem) GetColumnBasisNode().Items[0]);
          treeView.Items.Insert(treeView.Items.IndexOf(GetCrossTabReportTotalNode()), firstGroup);

          ReportTreeViewItem crossTabReportTotal = GetCrossTabReportTotalNode();
          crossTabReportTotal.Items.Clear();
          crossTabReportTotal.Items.Add(GenerateGrandTotalNode(reportDetailNumericColumns));
        }
        else
        {
          // Otherwise a "per group" node for the first entry of GetReportGroupNodes goes just
          // before Grand total, the slot that entry takes in the reverse order.
          ReportTreeViewItem firstSubTotal = GenerateCrossTabGroupTotalNode(GetReportGroupNodes()[0].ReportGroupTotalItem);
          GetCrossTabReportTotalNode().Items.Insert(GetCrossTabReportTotalNode().Items.Count - 1, firstSubTotal);
        
          if (groupCount > 1)
          {
            // With more than one group the subtotal node's "per non-numeric" texts are rewritten
            // from the current detail columns.
            RefreshCrossTabReportTotalOrGroupTotal(GetCrossTabReportGroupTotalNode());
          }
        }
        TriggerNonCrossTabTotalsVisibility(Visibility.Collapsed);
        
      }
      UpdateTreeViewIcons();
    }

    #endregion

    #region DeleteGroup

    /// <summary>
    /// The cross-tab totals are fixed first because RemoveGroupTotal finds the group by its
    /// position among the group nodes, which needs the group still present; base deletion then runs
    /// with SelectedNode.
    /// </summary>
    public override void DeleteGroupHeader(ReportTreeViewItem reportGroupNode)
    {
      RemoveGroupTotal();
      
      base.DeleteGroupHeader(SelectedNode);
      UpdateTreeViewIcons();
    }

    /// <summary>
    /// Removes the cross-tab total entry of the selected group. The last group owns the subtotal
    /// node; any other group owns a "per group" node in the report total.
    /// </summary>
    private void RemoveGroupTotal()
    {
      if (GetColumnBasisNode() != null)
      {
        List<ReportTreeViewItem> groupByNodes = GetReportGroupNodes();
        int indexOfGroupBy = groupByNodes.IndexOf(SelectedNode);

        ReportTreeViewItem crossTabReportTotal = GetCrossTabReportTotalNode();
        // If the last group is removed and others remain, the second-last group takes over the
        // subtotal node and its "per group" node at index 0 is dropped. If no other group remains,
        // the report total goes back to the checkbox pairs.
        if (indexOfGroupBy == GroupCount() - 1)
        {
          // deleting last group
          ReportTreeViewItem groupTotal = GetCrossTabReportGroupTotalNode();
          int groupTotalIndex = treeView.Items.IndexOf(groupTotal);
          treeView.Items.Remove(groupTotal);

          if (groupByNodes.Count > 1)
          {
            crossTabReportTotal.Items.RemoveAt(0);  
            ReportTreeViewItem newGroupTotal = new ReportTreeViewItem("Sum", string.Format("{0}{1} {2}", REPORT_SUB_TOTAL_HEADER, ":", groupByNodes[groupByNodes.Count - 2].ReportColumn.Label), NodeType.CrossTabReportGroupTotal);
            AttachCrossTabTotalNodes(GetNumericColumnsFromChildren(ReportDetailNode, true), newGroupTotal, (ReportTreeViewItem) GetColumnBasisNode().Items[0]);
            treeView.Items.Insert(groupTotalIndex, newGroupTotal);
          }
          else
          {
            crossTabReportTotal.Items.Clear();  // removes grand totals which would be the only thing there, if no group
            AttachCrossTabTotalNodes(GetNumericColumnsFromChildren(ReportDetailNode, true), crossTabReportTotal, (ReportTreeViewItem) GetColumnBasisNode().Items[0]);
          }
        }
        else
        {
          List<ReportTreeViewItem> crossTabReportTotalChildren = new List<ReportTreeViewItem>();
          foreach (ReportTreeViewItem node in crossTabReportTotal.Items)
          {
            crossTabReportTotalChildren.Add(node);
          }

          // Same reversed indexing as MoveGroupTotal: with groups A, B, C, deleting A (index 0)
          // removes reversed index 1, which is per A.
          crossTabReportTotalChildren.Reverse();
          crossTabReportTotalChildren.RemoveAt(indexOfGroupBy + 1);
          crossTabReportTotalChildren.Reverse();

          crossTabReportTotal.Items.Clear();
          foreach (ReportTreeViewItem node in crossTabReportTotalChildren)
          {
            crossTabReportTotal.Items.Add(node);
          }
        }
      }
    }

    #endregion

    #region MoveFieldsToReportDetail

    /// <summary>
    /// Rewrites only the "per non-numeric columns" texts of a total node laid out by
    /// AttachCrossTabTotalNodes. Item 0 is used directly for one numeric column, and item 0 of each
    /// per-column node for several.
    /// </summary>
    private void RefreshCrossTabReportTotalOrGroupTotal(ReportTreeViewItem nodeToRefresh)
    {
      List<ReportTreeViewItem> numericColumns = GetNumericColumnsFromChildren(ReportDetailNode, true);
      string nonNumericFieldsLabel = ExtractNonNumericColumnsLabel();

      if (numericColumns.Count == 1)
      {
        ((ReportTreeViewItem)nodeToRefresh.Items[0]).NodeTextBlock.Text = string.Format("{0} {1}", PER, nonNumericFieldsLabel);
      }
      else if (numericColumns.Count > 1)
      {
        foreach (ReportTreeViewItem child in nodeToRefresh.Items)
        {
          ((ReportTreeViewItem)child.Items[0]).NodeTextBlock.Text = string.Format("{0} {1}", PER, nonNumericFieldsLabel);
        }
      }
    }

    /// <summary>
    /// Removes the selected group's cross-tab total, runs the base move, then refreshes the "per
    /// non-numeric" texts, because the detail's columns have changed.
    /// </summary>
    public override void MoveFieldsToReportDetail()
    {
      RemoveGroupTotal();

      base.MoveFieldsToReportDetail();
      if (GetColumnBasisNode() != null)
      {
        // With groups the pairs live in the subtotal node; without groups they live in the report
        // total.
        if (GroupCount() > 0)
        {
          RefreshCrossTabReportTotalOrGroupTotal(GetCrossTabReportGroupTotalNode());
        }
        else
        {
          RefreshCrossTabReportTotalOrGroupTotal(GetCrossTabReportTotalNode());
        }
        ReorderNumericNodes();
      }

      UpdateTreeViewIcons();
    }
    #endregion

    #region AddRemove

    /// <summary>
    /// The target is checked before the base call, since it decides whether the detail's cross-tab
    /// pairs need rebuilding afterwards.
    /// </summary>
    protected override void AddRemoveFieldApply(List<ReportTreeViewItem> selectedNodes, ReportTreeViewItem reportNode)
    {
      bool reportDetail = reportNode.ReportNodeType == NodeType.ReportDetail;
      base.AddRemoveFieldApply(selectedNodes, reportNode);
      if (GetColumnBasisNode() != null)
      {
        if (reportDetail)
        {
          List<ReportTreeViewItem> numericChildren = GetNumericColumnsFromChildren(ReportDetailNode, true);
          ReportTreeViewItem columnBasisChild = (ReportTreeViewItem)GetColumnBasisNode().Items[0];
          ReportTreeViewItem crossTabTotalNode;
          if (GroupCount() > 0)
          {
            crossTabTotalNode = GetCrossTabReportGroupTotalNode();
          }
          else
          {
            crossTabTotalNode = GetCrossTabReportTotalNode();
          }
          // The pair node is cleared and rebuilt against the current detail columns, because
          // adding or removing detail fields changes the numeric list and the non-numeric label.
          crossTabTotalNode.Items.Clear();
          AttachCrossTabTotalNodes(numericChildren, crossTabTotalNode, columnBasisChild);
        }
        
      }

      // Numeric nodes are reordered after any change to the detail node, whether or not a column
      // basis exists.
      if (reportDetail)
      {
        ReorderNumericNodes();
      }
    }
    #endregion
  }
}
