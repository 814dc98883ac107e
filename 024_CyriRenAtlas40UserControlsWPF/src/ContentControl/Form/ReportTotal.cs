/*
 * Command handlers that let the user choose how a report column is totalled: summed, counted,
 * shown as text or not totalled. Each handler reads the sender as the ReportTotal control and
 * checks its SelectedNode when WPF queries availability. On execution it passes the matching
 * ReportTotal.TotalType and that node to SetColumnReportType. Count, Text and None need only a
 * selected node, while Sum also needs a numeric or calculated column.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    //Custom command options for reportTotal
    public class ReportTotalSumCommand : CommandModel
    {
        public ReportTotalSumCommand(string str) : base(str) { }
        /// <summary>
        /// With no node selected, CanExecute is never assigned and keeps its default of false, but
        /// the event is still marked handled.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            ReportTreeViewItem node = (sender as ReportTotal).SelectedNode;

            if (node != null)
            {
                // If a node is selected, enable command if the field is a numeric field or the column is calculated.
                bool numericField = node.ReportColumn.Fields.Count > 0 ? node.ReportColumn.Fields[0].isNumeric() : false;
                bool calculatedColumn = node.ReportColumn.ColumnType == AtlasCommon.ColumnType.CalculatedField;
                //enable on numeric field
                e.CanExecute = numericField ? true : calculatedColumn;
            }

            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            (sender as ReportTotal).SetColumnReportType(ReportTotal.TotalType.Sum, (sender as ReportTotal).SelectedNode);
        }
    }

    public class ReportTotalCountCommand : CommandModel
    {
        public ReportTotalCountCommand(string str) : base(str) { }
        /// <summary>
        /// Counting is offered for any selected node, whatever its field type.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            ReportTreeViewItem node = (sender as ReportTotal).SelectedNode;

            if (node != null)
                e.CanExecute = true;
            else
                e.CanExecute = false;

            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            (sender as ReportTotal).SetColumnReportType(ReportTotal.TotalType.Count, (sender as ReportTotal).SelectedNode);
        }
    }

    public class ReportTotalTextCommand : CommandModel
    {
        public ReportTotalTextCommand(string str) : base(str) { }
        /// <summary>
        /// Text totals carry no field-type restriction, so any selected node enables this command.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            ReportTreeViewItem node = (sender as ReportTotal).SelectedNode;

            if (node != null)
                e.CanExecute = true;
            else
                e.CanExecute = false;

            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            (sender as ReportTotal).SetColumnReportType(ReportTotal.TotalType.Text, (sender as ReportTotal).SelectedNode);
        }
    }

    public class ReportTotalNoneCommand : CommandModel
    {
        public ReportTotalNoneCommand(string str) : base(str) { }
        /// <summary>
        /// Choosing None is how a column's total is cleared, and it is offered for any selected
        /// node.
        /// </summary>
        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            ReportTreeViewItem node = (sender as ReportTotal).SelectedNode;

            if (node != null)
                e.CanExecute = true;
            else
                e.CanExecute = false;

            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            (sender as ReportTotal).SetColumnReportType(ReportTotal.TotalType.None, (sender as ReportTotal).SelectedNode);
        }
    }
}
