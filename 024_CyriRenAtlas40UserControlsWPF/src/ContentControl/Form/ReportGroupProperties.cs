/*
 * Provides a property dialog for editing one report group's column settings: header and footer
 * styles, line and page breaks, visibility flags, and date grouping. The constructor fills a combo
 * of report levels and marks the given node as selected, and the selection handler loads that
 * node's column into the controls. OK and Apply write the controls back to the column of whichever
 * level is currently selected, and OK also closes the dialog. Break-position combos share a fixed
 * index order (0 None, 1 Before, 2 After, 3 Both) that the load and save helpers must both follow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for ReportGroupProperties.xaml
    /// </summary>
    public partial class ReportGroupProperties : frmBase
    {
        public const string DEFAULT_HEADER_STYLE = "Header 1";
        public const string DEFAULT_FOOTER_STYLE = "Total";
        /// <summary>
        /// Looked up once, when the type is first used, from the label resources under its label
        /// key.
        /// </summary>
        public static string STR_APPLY = AtlasLabelResource.GetLabel("@LBL109");
        private ReportTreeViewItem _reportGroupNode;

        /// <summary>
        /// Style names taken from the host's add-in state, and used as the items of both the header
        /// and footer style combos.
        /// </summary>
        private readonly List<string> _styles;
        
        /// <summary>
        /// Builds only the visual tree; no report levels or styles are loaded.
        /// </summary>
        public ReportGroupProperties()
        {
            InitializeComponent();
        }

        public ReportGroupProperties(ReportTreeViewItem reportGroupNode, AtlasUserControlBase host, List<ReportTreeViewItem> reportGroupNodes)
            : base(host)
        {
            InitializeComponent();
            Location();
            // Assigned before the level list is filled, so the styles are ready if the selection
            // handler runs while items are added.
            _styles = host.AddInState.Styles;
            PopulateReportTotalList(reportGroupNodes, reportGroupNode);
        }

        /// <summary>
        /// Copies one node's column settings into the controls; called from the level selection
        /// handler each time a level is picked.
        /// </summary>
        private void LoadReportGroupNodeSettings(ReportTreeViewItem reportGroupNode)
        {
            Title = "Properties";

            ActiveReportGroupNode = reportGroupNode;
            CyriRen.Atlas40.AtlasCommon.Type.Column c = reportGroupNode.ReportColumn;

            lstHeaderStyle.ItemsSource = _styles;
            // Clears any selection left from a previously shown level before the stored style is
            // applied. A stored style that is not among the items leaves the selection empty, and
            // saving then writes an empty string.
            lstHeaderStyle.SelectedIndex = -1;
            if (c.Attributes.ContainsKey(ColumnAttributes.HEADER_STYLE))
            {
                lstHeaderStyle.SelectedItem = c.Attributes[ColumnAttributes.HEADER_STYLE];
            }

            lstFooterStyle.ItemsSource = _styles;
            lstFooterStyle.SelectedIndex = -1;
            if (c.Attributes.ContainsKey(ColumnAttributes.FOOTER_STYLE))
            {
                lstFooterStyle.SelectedItem = c.Attributes[ColumnAttributes.FOOTER_STYLE];
            }

            UpdateComboBoxBreakPosition(c.HeaderLineBreak, lstHeaderLineBreak);
            UpdateComboBoxBreakPosition(c.FooterLineBreak, lstFooterLineBreak);
            UpdateComboBoxBreakPosition(c.HeaderPageBreak, lstHeaderPageBreak);
            UpdateComboBoxBreakPosition(c.FooterPageBreak, lstFooterPageBreak);

            chkGroupTotal.IsChecked = c.HideGroupTotal;
            chkIncludeGroup.IsChecked = c.IncludeReportGroupIfNoData;
            chkIncludeGroupColumnHeadings.IsChecked = c.ShowGroupColumnHeadings;
            chkMissingPeriod.IsChecked = c.ShowMissingPeriods;
            chkHeadingNumbering.IsChecked = c.HeadingNumbering;

            // Only the first field's type decides whether date grouping applies.
            if (reportGroupNode.ReportColumn.Fields[0].Type.Equals("Date") || reportGroupNode.ReportColumn.Fields[0].Type.Equals("DateTime"))
            {
                comboDateGrouping.Items.Clear();
                ComboBoxItem item;
                // Items follow the enum's value order, so an item's index is treated as the enum's
                // numeric value here and in ApplyChanges.
                foreach (var dataRound in Enum.GetValues(typeof(Column.DataRoundingType)))
                {
                    item = new ComboBoxItem();
                    item.Content = dataRound.ToString();
                    comboDateGrouping.Items.Add(item);
                }
                comboDateGrouping.SelectedIndex = (int)c.DataRounding;
                lblDateGrouping.IsEnabled = true;
                comboDateGrouping.IsEnabled = true;
                chkMissingPeriod.IsEnabled = true;
            }
            else
            {
                lblDateGrouping.IsEnabled = false;
                comboDateGrouping.IsEnabled = false;
                chkMissingPeriod.IsEnabled = false;
                // The combo is disabled here, so ApplyChanges leaves DataRounding and
                // ShowMissingPeriods as they were.
                comboDateGrouping.SelectedIndex = 6;
            }
        }

        /// <summary>
        /// Adds one item per node, showing the node's tree text and wrapping the node so the
        /// selection handler and ApplyChanges can reach it; the item equal to selectedTVI starts
        /// selected.
        /// </summary>
        public void PopulateReportTotalList(List<ReportTreeViewItem> reportTotalList, ReportTreeViewItem selectedTVI)
        {
            lstReportLevel.Items.Clear();
            CustomComboBoxItem<ReportTreeViewItem> item;
            foreach (ReportTreeViewItem item2 in reportTotalList)
            {
                item = new CustomComboBoxItem<ReportTreeViewItem>(item2);
                item.Content = item2.NodeTextBlock.Text;
                if (item2.Equals(selectedTVI))
                {
                    item.IsSelected = true;
                }
                lstReportLevel.Items.Add(item);
            }
        }

        public ReportTreeViewItem ActiveReportGroupNode
        {
            get { return _reportGroupNode; }
            set { _reportGroupNode = value; }
        }

        /// <summary>
        /// Inverse of GetBreakPosition; None and any unlisted value select index 0.
        /// </summary>
        private static void UpdateComboBoxBreakPosition(Column.BreakPosition breakPosition, ComboBox comboBox)
        {
            switch (breakPosition)
            {
                case Column.BreakPosition.Before:
                    comboBox.SelectedIndex = 1; 
                    break;
                case Column.BreakPosition.After:
                    comboBox.SelectedIndex = 2; 
                    break;
                case Column.BreakPosition.Both:
                    comboBox.SelectedIndex = 3;
                    break;
                default: 
                    comboBox.SelectedIndex = 0; 
                    break;
            }
        }

        #region User Actions

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
            Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes to the level selected in lstReportLevel at the time of the click, which can
        /// differ from the node passed to the constructor.
        /// </summary>
        private void ApplyChanges()
        {
            CyriRen.Atlas40.AtlasCommon.Type.Column c = ((CustomComboBoxItem<ReportTreeViewItem>)(lstReportLevel.SelectedItem)).Data.ReportColumn;
            c.HeaderLineBreak = GetBreakPosition(lstHeaderLineBreak);
            c.FooterLineBreak = GetBreakPosition(lstFooterLineBreak);
            c.HeaderPageBreak = GetBreakPosition(lstHeaderPageBreak);
            c.FooterPageBreak = GetBreakPosition(lstFooterPageBreak);

            c.HideGroupTotal = chkGroupTotal.IsChecked.Value;
            c.IncludeReportGroupIfNoData = chkIncludeGroup.IsChecked.Value;
            c.ShowGroupColumnHeadings = chkIncludeGroupColumnHeadings.IsChecked.Value;
            // Both style attributes are always written, as an empty string when no style is
            // selected.
            c.Attributes[ColumnAttributes.HEADER_STYLE] = lstHeaderStyle.SelectedItem == null ? string.Empty : lstHeaderStyle.SelectedItem.ToString();
            c.Attributes[ColumnAttributes.FOOTER_STYLE] = lstFooterStyle.SelectedItem == null ? string.Empty : lstFooterStyle.SelectedItem.ToString();

            if (comboDateGrouping.IsEnabled)
            {
                c.DataRounding = (Column.DataRoundingType)Enum.ToObject(typeof(Column.DataRoundingType), comboDateGrouping.SelectedIndex);
                c.ShowMissingPeriods = chkMissingPeriod.IsChecked.Value.Equals(true);
                // Turning missing periods off also drops the two related attributes.
                if (!c.ShowMissingPeriods)
                {
                    c.Attributes.Remove(ColumnAttributes.MISSING_PERIOD_FOR_DATE_RANGE);
                    c.Attributes.Remove(ColumnAttributes.LISTING_MISSING_PERIOD);
                }
            }
            c.HeadingNumbering = chkHeadingNumbering.IsChecked.Value.Equals(true);

        }




        /// <summary>
        /// Maps the shared index order back to a position; index 0, or -1 when nothing is selected,
        /// gives None.
        /// </summary>
        private static Column.BreakPosition GetBreakPosition(ComboBox comboBox)
        {
            switch (comboBox.SelectedIndex)
            {
                case 1: return Column.BreakPosition.Before;
                case 2: return Column.BreakPosition.After;
                case 3: return Column.BreakPosition.Both;
                default: return Column.BreakPosition.None;
            }
        }
        #endregion

        /// <summary>
        /// Reloads the controls from the newly selected level, discarding unapplied edits to the
        /// previous one.
        /// </summary>
        private void lstReportLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadReportGroupNodeSettings(((CustomComboBoxItem<ReportTreeViewItem>)(lstReportLevel.SelectedItem)).Data); 
        }
    }
}
