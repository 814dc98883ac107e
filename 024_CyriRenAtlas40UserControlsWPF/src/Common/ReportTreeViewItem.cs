/*
 * Builds a tree item for report editing whose header is a custom WPF Grid: an icon and label,
 * optionally with a leading checkbox, a hidden edit TextBox for editable node types, and a
 * trailing plus icon when a main table is attached. The constructor chosen decides the header
 * layout, and the fields it assigns first (node type, column, main table) steer what the header
 * builders add. The plus icon swaps between normal and hover images on mouse enter and leave, and
 * a click on it or a double-click on the label runs the insert-main-table delegate. The other
 * properties carry report metadata for callers, and a column's custom label is kept in sync with
 * the column's attributes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ax = CyriRen.Atlas40.AtlasCommon.AxType;
using AtlasCommon = CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    /// <summary>
    /// Report specific TreeViewItem. Its ReportNodeType and ReportColumn properties indicate
    /// the node type of this TreeViewItem and the column it belongs to.
    /// </summary>
    public class ReportTreeViewItem : TreeViewItem
    {
        private string _imageStr;
        /// <summary>
        /// Holds the header image built by ImageText or assigned through Icon; CheckBoxImageText
        /// uses a local image and leaves this unset.
        /// </summary>
        private Image _icon;
        /// <summary>
        /// Replaced by a new Image each time the mouse enters or leaves it, so it always refers to
        /// the image currently shown.
        /// </summary>
        private Image _plusIcon;
        private string _text = string.Empty;
        private string _undoText;
        private NodeType _reportNodeType;
        private AtlasCommon.Type.Column _reportColumn;
        private AtlasCommon.AxType.AxField _reportField;
        private CheckBox _nodeCheckBox;
        private TextBox _nodeTextBox;
        private TextBlock _textBlock;
        private Ax.Aot _mainTable;
        private AtlasCommon.Type.DataSource _ds;
        private AtlasCommon.Type.Column _relatedColumn;
        private ReportTreeViewItem _reportGroupItem;
        private ReportTreeViewItem _reportTotalItem;
        private ReportTreeViewItem _reportGroupTotalItem;
        /// <summary>
        /// Invoked with the plus icon's mouse event when the plus icon is clicked or the label is
        /// double-clicked; when null those gestures do nothing.
        /// </summary>
        public InsertMainTableDelegate _InsertMainTableDelegate;

        public ReportTreeViewItem(string imageStr, string text, NodeType reportNodeType)
        {
            this.ImageStr = imageStr;
            this._text = text;
            // Must be set before the header is built, because ImageText reads ReportNodeType to
            // decide whether to add the hidden edit TextBox.
            this._reportNodeType = reportNodeType;
            // Without an image name no Header is assigned, so the item shows no custom header and
            // NodeTextBlock stays null.
            if (imageStr != null)
            {
                Header = ImageText(imageStr, text);
            }
        }
        public ReportTreeViewItem(string imageStr, string text, NodeType reportNodeType, AtlasCommon.Type.Column column)
        {
            this.ImageStr = imageStr;
            this._text = text;
            this._reportNodeType = reportNodeType;
            // Assigned to the field rather than the ReportColumn property, so no custom-label
            // lookup runs here; it must precede the header so the label can include the column's
            // label.
            this._reportColumn = column;
            if (imageStr != null)
            {
                Header = ImageText(imageStr, text);
            }
        }
        public ReportTreeViewItem(string imageStr, string text, NodeType reportNodeType, AtlasCommon.Type.Column column, bool? selected)
        {
            this.ImageStr = imageStr;
            this._text = text;
            this._reportNodeType = reportNodeType;
            this._reportColumn = column;
            if (imageStr != null)
            {
                // The nullable selection allows an indeterminate checkbox; bold is false, so the
                // label is never bold for this form.
                Header = CheckBoxImageText(selected, imageStr, text, false);
            }
        }
        public ReportTreeViewItem(string imageStr, string text, NodeType reportNodeType, bool selected, Ax.Aot mainTable, InsertMainTableDelegate del)
        {
            this.ImageStr = imageStr;
            this._text = text;
            this._reportNodeType = reportNodeType;
            // Assigned before the header is built so CheckBoxImageText adds the plus icon and its
            // click wiring; the label is bold exactly when the item starts selected.
            this.MainTable = mainTable;
            this._InsertMainTableDelegate = del;
            Header = CheckBoxImageText(selected, imageStr, text, selected);
        }
        /// <summary>
        /// If I want to create my own headers for the nodes, this function creates an image/text combined
        /// header.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private UIElement ImageText(string image, string text)
        {
            return ImageText(ClientUtility.ImageGet(image), text);
        }
        private UIElement ImageText(BitmapImage image, string text)
        {
            // Lays out one row of auto-width columns: the icon in column 0 and the label in column
            // 1.
            Grid stack = new Grid();
            RowDefinition row = new RowDefinition();
            stack.RowDefinitions.Add(row);
            ColumnDefinition column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            stack.ColumnDefinitions.Add(column);
            // Kept in _icon so the Icon getter and the header refer to the same image.
            _icon = AtlasUserControlHelper.Icon(image);
            stack.Children.Add(_icon);
            column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            column.Width = GridLength.Auto;
            stack.ColumnDefinitions.Add(column);
            NodeTextBlock = new TextBlock();
            if (_reportColumn != null)
            {
                // For text "Amount" and a column labelled "Sales" the label reads "Amount
                // (Sales)".
                NodeTextBlock.Text = String.Format("{0} ({1})", text, _reportColumn.Label);
            }
            else
            {
                NodeTextBlock.Text = text;
            }
            NodeTextBlock.Margin = AtlasUserControlHelper.TreeViewItemLabelMargin;
            NodeTextBlock.Padding = AtlasUserControlHelper.TreeViewItemLabelPadding;
            stack.Children.Add(NodeTextBlock);
            Grid.SetColumn(NodeTextBlock, 1);
            // Editable node types get a TextBox in the same grid column as the label, so when made
            // visible it sits over it; it starts hidden and holds the raw text without the column
            // suffix.
            if(ReportNodeType == NodeType.Text || ReportNodeType == NodeType.LeafNode || ReportNodeType == NodeType.ColumnBasisChild || ReportNodeType == NodeType.Managed)
            {
                column = new ColumnDefinition();
                column.Width = GridLength.Auto;
                stack.ColumnDefinitions.Add(column);          
                NodeTextBox = new TextBox();
                NodeTextBox.Text = text;
                NodeTextBox.Margin = new Thickness(0, 0, 0, 0);
                NodeTextBox.Visibility = Visibility.Hidden;
                stack.Children.Add(NodeTextBox);
                Grid.SetColumn(NodeTextBox, 1);
            }
            return stack;
        }
        /// <summary>
        /// If I want to create my own headers for the nodes, this function creates an image/text combined
        /// header with checkbox.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private UIElement CheckBoxImageText(bool? selected, string image, string text, bool? bold)
        {
            return CheckBoxImageText(selected, ClientUtility.ImageGet(image), text, bold);
        }
        private UIElement CheckBoxImageText(bool? selected, BitmapImage image, string text, bool? bold)
        {
            // Columns are added left to right, and i tracks the index of the last placed child:
            // with an image and a main table the checkbox is in 0, the icon in 1, the label in 2
            // and the plus icon in 3; without an image the label is in 1 and the plus icon in 2.
            Grid stack = new Grid();
            RowDefinition row = new RowDefinition();
            stack.RowDefinitions.Add(row);
            ColumnDefinition column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            stack.ColumnDefinitions.Add(column);
            NodeCheckBox = new CheckBox();
            NodeCheckBox.IsChecked = selected;
            NodeCheckBox.VerticalAlignment = VerticalAlignment.Center;
            // Tag points back to this item so checkbox handlers can find the owning tree item.
            NodeCheckBox.Tag = this;
            stack.Children.Add(NodeCheckBox);
            int i = 0;
            if (image != null)
            {
                column = new ColumnDefinition();
                column.Width = GridLength.Auto;
                stack.ColumnDefinitions.Add(column);
                Image icon = AtlasUserControlHelper.Icon(image);
                stack.Children.Add(icon);
                icon.Margin = AtlasUserControlHelper.TreeViewItemImageMargin;
                i++;
                Grid.SetColumn(icon, i);
            }
            column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            stack.ColumnDefinitions.Add(column);
            NodeTextBlock = new TextBlock();
            // A main table takes precedence over the column label; the text gets a trailing space
            // and no suffix.
            if (MainTable != null)
            {
                NodeTextBlock.Text = String.Format("{0} ", text);
            }
            else if(_reportColumn != null)
            {
                NodeTextBlock.Text = String.Format("{0} ({1})", text, _reportColumn.Label);
            }
            else
            {
                NodeTextBlock.Text = text;
            }
            NodeTextBlock.Margin = AtlasUserControlHelper.TreeViewItemLabelMargin;
            NodeTextBlock.Padding = AtlasUserControlHelper.TreeViewItemLabelPadding;
            // Compared with true so that both null and false leave the normal weight.
            if (bold == true)
            {
                NodeTextBlock.FontWeight = FontWeights.Bold;
            }
            stack.Children.Add(NodeTextBlock);
            i++;
            Grid.SetColumn(NodeTextBlock, i);
            if (MainTable != null)
            {
                column = new ColumnDefinition();
                column.Width = GridLength.Auto;
                stack.ColumnDefinitions.Add(column);
                // The normal image only has MouseEnter and click handlers; the hover image
                // installed on enter carries the MouseLeave handler, so each swap wires the
                // opposite transition.
                _plusIcon = ClientUtility.IconGet("FieldPlus");
                stack.Children.Add(_plusIcon);
                _plusIcon.Margin = AtlasUserControlHelper.TreeViewItemImageMargin;
                _plusIcon.MouseEnter += new MouseEventHandler(_plusIcon_MouseEnter);
                _plusIcon.MouseLeftButtonUp += new MouseButtonEventHandler(_plusIcon_MouseLeftButtonUp);
                NodeTextBlock.MouseLeftButtonDown += (object ss, MouseButtonEventArgs ee) =>
                {
                    // Only a double-click on the label triggers the insert; single clicks are left
                    // to normal tree selection.
                    if (ee.ClickCount == 2)
                    {
                        _plusIcon_MouseLeftButtonUp(ss, ee);
                    }
                };
                i++;
                Grid.SetColumn(_plusIcon, i);
            }
            return stack;
        }

        /// <summary>
        /// Shows a wait cursor while the delegate runs synchronously, then restores the arrow
        /// cursor.
        /// </summary>
        private void _plusIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this._InsertMainTableDelegate != null)
            {
                this.Cursor = Cursors.Wait;
                _InsertMainTableDelegate(sender, e);
                this.Cursor = Cursors.Arrow;
            }
        }

        private void _plusIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            // Builds a fresh normal image instead of reusing the earlier one, wires MouseEnter and
            // click again, and puts it into the header through ChangeIcon.
            _plusIcon = ClientUtility.IconGet("FieldPlus");
            _plusIcon.Margin = AtlasUserControlHelper.TreeViewItemImageMargin;
            _plusIcon.MouseEnter += new MouseEventHandler(_plusIcon_MouseEnter);
            _plusIcon.MouseLeftButtonUp += new MouseButtonEventHandler(_plusIcon_MouseLeftButtonUp);
            AtlasUserControlHelper.ChangeIcon(this, _plusIcon);
            this.Cursor = Cursors.Arrow;
        }

        private void _plusIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
            // Builds a fresh hover image with MouseLeave and click handlers; it has no MouseEnter
            // handler, so entering does not repeat until the leave handler restores the normal
            // image.
            _plusIcon = ClientUtility.IconGet("FieldPlusMouseOver");
            _plusIcon.Margin = AtlasUserControlHelper.TreeViewItemImageMargin;
            _plusIcon.MouseLeave += new MouseEventHandler(_plusIcon_MouseLeave);
            _plusIcon.MouseLeftButtonUp += new MouseButtonEventHandler(_plusIcon_MouseLeftButtonUp);
            AtlasUserControlHelper.ChangeIcon(this, _plusIcon);
        }
        /// <summary>
        /// Setting this only replaces the stored reference; the image shown in the header does not
        /// change.
        /// </summary>
        public Image PlusIcon
        {
            get
            {
                return _plusIcon;
            }
            set
            {
                _plusIcon = value;
            }
        }
        /// <summary>
        /// we need to keep the text of each TreeViewItem
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            // Changes only the stored text; the label and edit box already built in the header
            // keep their earlier text.
            set
            {
                _text = value;
            }
        }
        /// <summary>
        /// Keeps the text of a TreeViewItem for undo purposes.
        /// </summary>
        public string UndoText
        {
            get
            {
                return _undoText;
            }
            set
            {
                _undoText = value;
            }
        }
        /// <summary>
        /// indicates the node type of this node
        /// </summary>
        public NodeType ReportNodeType
        {
            get
            {
                return _reportNodeType;
            }
            set
            {
                _reportNodeType = value;
            }
        }
        /// <summary>
        /// if this node is created from reportbasis/column, it has a column field.
        /// </summary>
        public AtlasCommon.Type.Column ReportColumn
        {
            // Expects a non-null column, since the attribute lookup dereferences it.
            get
            {
                return _reportColumn;
            }
            set
            {
                _reportColumn = value;
                // The edit box is cleared first, so it ends empty unless the column carries a
                // non-empty custom label.
                if (NodeTextBox != null)
                {
                    NodeTextBox.Text = String.Empty;
                }
                string label;
                // A missing or empty custom label leaves CustomLabel at its previous value; a
                // non-empty one goes through CustomLabel, which writes the same value back into
                // the column attributes.
                if (_reportColumn.Attributes.TryGetValue(AtlasCommon.ColumnAttributes.CustomLabel, out label))
                {
                    if (!String.IsNullOrEmpty(label))
                    {
                        CustomLabel = label;
                        if (NodeTextBox != null)
                        {
                            NodeTextBox.Text = label;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// this is a checkbox check for each node.
        /// </summary>
        public CheckBox NodeCheckBox
        {
            get
            {
                return _nodeCheckBox;
            }
            set
            {
                _nodeCheckBox = value;
            }
        }

        public AtlasCommon.AxType.AxField ReportField
        {
            get
            {
                return _reportField;
            }
            set
            {
                _reportField = value;
            }
        }

        public TextBlock NodeTextBlock
        {
            get
            {
                return _textBlock;
            }
            set
            {
                _textBlock = value;
            }
        }

        public string ImageStr
        {
            get
            {
                return _imageStr;
            }
            set
            {
                _imageStr = value;
            }
        }

        /// <summary>
        /// changes the icon of a treeviewitem.
        /// </summary>
        /// <param name="iconName"></param>
        public void ChangeIcon(string iconName)
        {
            // The name is stored before the Icon setter swaps the new image into the header.
            ImageStr = iconName;
            Icon = ClientUtility.IconGet(ImageStr);
        }

        public TextBox NodeTextBox
        {
            get
            {
                return _nodeTextBox;
            }
            set
            {
                _nodeTextBox = value;
            }
        }

        public Ax.Aot MainTable
        {
            get
            {
                return _mainTable;
            }
            set
            {
                _mainTable = value;
            }
        }

        public AtlasCommon.Type.DataSource Ds
        {
            get
            {
                return _ds;
            }
            set
            {
                _ds = value;
            }
        }

        public AtlasCommon.Type.Column RelatedColumn
        {
            get
            {
                return _relatedColumn;
            }
            set
            {
                _relatedColumn = value;
            }
        }

        public ReportTreeViewItem ReportGroupItem
        {
            get
            {
                return _reportGroupItem;
            }
            set
            {
                _reportGroupItem = value;
                // Links both ways: the group item gets this item as its group-total item; a null
                // value throws here because it is dereferenced.
                value.ReportGroupTotalItem = this;
            }
        }

        public ReportTreeViewItem ReportTotalItem
        {
            get
            {
                return _reportTotalItem;
            }
            set
            {
                _reportTotalItem = value;
            }
        }

        public ReportTreeViewItem ReportGroupTotalItem
        {
            get
            {
                return _reportGroupTotalItem;
            }
            set
            {
                // Unlike ReportGroupItem, this setter does not link back to the other item.
                _reportGroupTotalItem = value;
            }
        }

        public Image Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                // The new image is put into the header first, then stored and given the standard
                // image margin.
                AtlasUserControlHelper.ChangeIcon(this, value);
                _icon = value;
                _icon.Margin = AtlasUserControlHelper.TreeViewItemImageMargin;
            }
        }
        /// <summary>
        /// This label is usually null, used for changing the label of the nodes.
        /// 1. user enters a name for the column when doing groupby field/sum field
        /// 2. user renames a column
        /// the custom label is inserted into the column.
        /// </summary>
        private string _customLabel;

        public string CustomLabel
        {
            get
            {
                return _customLabel;
            }
            set
            {
                // When a column is attached the value, null included, is written into its
                // CustomLabel attribute; without a column it is only kept here.
                _customLabel = value;
                if (ReportColumn != null)
                {
                    ReportColumn.Attributes[AtlasCommon.ColumnAttributes.CustomLabel] = _customLabel;
                }
            }
        }

    }
}
