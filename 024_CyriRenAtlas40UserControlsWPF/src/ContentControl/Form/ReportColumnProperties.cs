using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Interaction logic for ReportColumnProperties.xaml: label, format, total label, paragraph
    /// styles and (for managed columns) validation string of the report's column nodes.
    /// </summary>
    public partial class ReportColumnProperties : frmBase
    {
        /// <summary>
        /// Must stay static because the XAML reads it through x:Static.
        /// </summary>
        public static string STR_APPLY = AtlasLabelResource.GetLabel("@LBL109");

        private readonly Query _query;
        private readonly List<string> _styles;
        // The label shown when the node was loaded, so Apply renames only on a change.
        private string _loadedLabel;

        public ReportColumnProperties()
        {
            InitializeComponent();
        }

        public ReportColumnProperties(Query query, ReportTreeViewItem columnNode, List<ReportTreeViewItem> columnNodes, AtlasUserControlBase host)
            : base(host)
        {
            InitializeComponent();
            Location();
            _query = query;
            _styles = host.AddInState.Styles;
            // Must run after _styles is assigned: selecting the edited node raises
            // SelectionChanged, which loads its settings.
            PopulateColumnList(columnNodes, columnNode);
        }

        /// <summary>
        /// Fills the column list and preselects selectedNode.
        /// </summary>
        public void PopulateColumnList(List<ReportTreeViewItem> columnNodes, ReportTreeViewItem selectedNode)
        {
            lstColumns.Items.Clear();
            foreach (ReportTreeViewItem node in columnNodes)
            {
                var item = new CustomComboBoxItem<ReportTreeViewItem>(node);
                item.Content = node.NodeTextBlock.Text;
                lstColumns.Items.Add(item);
                if (node.Equals(selectedNode))
                {
                    item.IsSelected = true;
                }
            }
        }

        private ReportTreeViewItem SelectedColumnNode
        {
            get
            {
                var item = lstColumns.SelectedItem as CustomComboBoxItem<ReportTreeViewItem>;
                return item == null ? null : item.Data;
            }
        }

        private void LoadColumnSettings(ReportTreeViewItem node)
        {
            Column c = node.ReportColumn;
            // A node without a column has nothing to edit.
            txtLabel.IsEnabled = txtFormatString.IsEnabled = txtTotalLabel.IsEnabled =
                lstParaStyle.IsEnabled = lstParaTotalStyle.IsEnabled = c != null;
            _loadedLabel = node.CustomLabel ?? node.NodeTextBox.Text;
            txtLabel.Text = _loadedLabel;
            if (c == null)
            {
                lblDataSource.Content = null;
                chkFromToDateFormat.IsEnabled = txtValidationString.IsEnabled = false;
                return;
            }

            bool hasField = c.Fields != null && c.Fields.Count > 0;
            DataSource ds = hasField && _query != null ? _query.GetDataSource(c.Fields[0].DataSourceKey) : null;
            lblDataSource.Content = ds == null ? null : ds.Label;

            txtFormatString.Text = c.FormatString;

            // From-to labels only apply to date columns grouped by a rounding period.
            bool isDate = hasField && (c.Fields[0].Type == "Date" || c.Fields[0].Type == "DateTime");
            chkFromToDateFormat.IsEnabled = isDate;
            chkFromToDateFormat.IsChecked = c.FromToDateFormat;

            string value;
            txtTotalLabel.Text = c.Attributes.TryGetValue(ColumnAttributes.TotalLabel, out value) ? value : string.Empty;

            LoadStyle(lstParaStyle, c, ColumnAttributes.ParaStyleName);
            LoadStyle(lstParaTotalStyle, c, ColumnAttributes.ParaTotalStyleName);

            // Managed columns carry the name of their validation function.
            txtValidationString.IsEnabled = node.ReportNodeType == NodeType.Managed;
            txtValidationString.Text = c.Attributes.TryGetValue(ColumnAttributes.ValidationString, out value) ? value : string.Empty;
        }

        /// <summary>
        /// A missing attribute, or a style not in the list, leaves the list unselected.
        /// </summary>
        private void LoadStyle(ComboBox list, Column c, ColumnAttributes attribute)
        {
            list.ItemsSource = _styles;
            list.SelectedIndex = -1;
            string value;
            if (c.Attributes.TryGetValue(attribute, out value) && !string.IsNullOrEmpty(value))
            {
                list.SelectedItem = value;
            }
        }

        #region User Actions

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
            Close();
        }

        /// <summary>
        /// Applies without closing. Closing later does not undo changes already applied.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ApplyChanges()
        {
            ReportTreeViewItem node = SelectedColumnNode;
            if (node == null || node.ReportColumn == null)
            {
                return;
            }
            Column c = node.ReportColumn;

            // Renames the node the way editing its text in the tree does; an empty label is ignored.
            string label = txtLabel.Text.Trim();
            if (label.Length > 0 && label != _loadedLabel)
            {
                if (node.UndoText == null)
                {
                    node.UndoText = node.Text;
                }
                AtlasUserContentControlReportColumnSelection.UpdateColumnLabel(label, node, MainWindow.Client);
                _loadedLabel = label;
                ((ComboBoxItem)lstColumns.SelectedItem).Content = node.NodeTextBlock.Text;
            }

            // An empty format lets the report use the field's default format.
            c.FormatString = txtFormatString.Text.Trim();

            if (chkFromToDateFormat.IsEnabled)
            {
                c.FromToDateFormat = chkFromToDateFormat.IsChecked == true;
            }

            // The report writes a total label only when the attribute exists.
            SetOrRemove(c, ColumnAttributes.TotalLabel, txtTotalLabel.Text);
            SetOrRemove(c, ColumnAttributes.ParaStyleName, lstParaStyle.SelectedItem as string);
            SetOrRemove(c, ColumnAttributes.ParaTotalStyleName, lstParaTotalStyle.SelectedItem as string);

            if (txtValidationString.IsEnabled)
            {
                c.Attributes[ColumnAttributes.ValidationString] = txtValidationString.Text.Trim();
            }
        }

        private static void SetOrRemove(Column c, ColumnAttributes attribute, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                c.Attributes.Remove(attribute);
            }
            else
            {
                c.Attributes[attribute] = value;
            }
        }
        #endregion

        /// <summary>
        /// Runs on every column change and reloads all controls from that column.
        /// </summary>
        private void lstColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReportTreeViewItem node = SelectedColumnNode;
            if (node != null)
            {
                LoadColumnSettings(node);
            }
        }
    }
}
