/*
 * Builds and inspects the header content of WPF tree nodes. Each header is a single-row Grid of
 * Auto-width columns that holds, from left to right, a CheckBox (for the checkbox builders only),
 * an optional 16-pixel Image, an optional collapsed TextBox, and a TextBlock label. The
 * TreeViewItem factories place such a Grid in Header, and the Extract methods later cast Header,
 * or a child's Parent, back to Grid and search its Children by type. Image names given as strings
 * are resolved through ClientUtility before the private builders run. Other helpers move nodes
 * between branches, swap a node's icon, expand or collapse a whole subtree, and lay elements side
 * by side.
 */
namespace CyriRen.Atlas40.UserControlsWPF
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using CyriRen.Atlas40.AtlasCommonClient;

    internal static class AtlasUserControlHelper
    {
        #region public static TreeViewItem TreeViewItem(string image, string text)

        /// <summary>
        /// Creates a plain node with no checkbox, so ExtractHeaderCheckBox must not be used on it,
        /// because its child 0 is the icon or the label.
        /// </summary>
        public static TreeViewItem TreeViewItem(string image, string text)
        {
            return new TreeViewItem
            {
                Header = AtlasUserControlHelper.ImageText(image, text)
            };
        }

        #endregion

        #region public static TreeViewItem TreeViewItem(bool? selected, string image, string text, bool bold)

        /// <summary>
        /// Creates a checkbox node with no event handler attached. The CheckBox is child 0 of the
        /// header Grid, which ExtractHeaderCheckBox relies on.
        /// </summary>
        public static TreeViewItem TreeViewItem(bool? selected, string image, string text, bool bold)
        {
            return new TreeViewItem
            {
                Header = AtlasUserControlHelper.CheckBoxImageText(selected, image, text, bold)
            };
        }

        #endregion

        #region public static string ExtractHeaderLabelContent(TreeViewItem item)

        /// <summary>
        /// Returns the text of the last TextBlock in the header, because the loop does not stop at
        /// the first match, or null if there is none. It throws InvalidCastException if Header is
        /// not a Grid.
        /// </summary>
        public static string ExtractHeaderLabelContent(TreeViewItem item)
        {
            string retVal = null;

            Grid header = (Grid)item.Header;

            foreach (UIElement u in header.Children)
            {
                if (u is TextBlock)
                {
                    retVal = ((TextBlock)u).Text.ToString();
                }

            }

            return retVal;
        }

        #endregion

        #region public static TextBlock ExtractHeaderTextBlock(TreeViewItem item)

        /// <summary>
        /// Unlike ExtractHeaderLabelContent, this stops at the first TextBlock. The headers built
        /// in this class hold only one, so the two methods find the same label.
        /// </summary>
        public static TextBlock ExtractHeaderTextBlock(TreeViewItem item)
        {
            TextBlock retVal = null;

            Grid header = (Grid)item.Header;

            foreach (UIElement u in header.Children)
            {
                if (u is TextBlock)
                {
                    retVal = u as TextBlock;
                    break;
                }

            }

            return retVal;
        }

        #endregion

        #region TextBox ExtractHeaderTextBox(TreeViewItem item)

        /// <summary>
        /// Finds the hidden edit box that only CheckBoxImageTextEditable adds. For every other
        /// header this returns null.
        /// </summary>
        public static TextBox ExtractHeaderTextBox(TreeViewItem item)
        {
            TextBox retVal = null;

            Grid header = (Grid)item.Header;

            foreach (UIElement u in header.Children)
            {
                if (u is TextBox)
                {
                    retVal = u as TextBox;
                    break;
                }

            }

            return retVal;
        }

        #endregion

        #region public static TextBlock ExtractHeaderTextBlock(CheckBox item)

        /// <summary>
        /// Works upward from a checkbox: its Parent is the header Grid, so the label returned is
        /// the one in the same header as that checkbox.
        /// </summary>
        public static TextBlock ExtractHeaderTextBlock(CheckBox item)
        {
            TextBlock retVal = null;

            Grid header = (Grid)item.Parent;

            foreach (UIElement u in header.Children)
            {
                if (u is TextBlock)
                {
                    retVal = u as TextBlock;
                    break;
                }

            }

            return retVal;
        }

        #endregion

        #region public static CheckBox ExtractHeaderCheckBox(TreeViewItem item)

        /// <summary>
        /// Assumes the checkbox is child 0. This holds for headers built by CheckBoxImageText and
        /// CheckBoxImageTextEditable, but on an ImageText header the cast throws.
        /// </summary>
        public static CheckBox ExtractHeaderCheckBox(TreeViewItem item)
        {
            Grid grid = (Grid)item.Header;
            return (CheckBox)grid.Children[0];
        }

        #endregion

        #region public static TreeViewItem ExtractTreeViewItem(CheckBox checkbox)

        /// <summary>
        /// Walks up two logical levels: the control's Parent is the header Grid, and the Grid's
        /// Parent is the TreeViewItem whose Header it is.
        /// </summary>
        public static TreeViewItem ExtractTreeViewItem(CheckBox checkbox)
        {
            return (TreeViewItem)((Grid)checkbox.Parent).Parent;
        }

        #endregion

        #region public static TreeViewItem ExtractTreeViewItem(Image plusIcon)

        /// <summary>
        /// Uses the same two-level walk as the CheckBox overload, starting from the icon.
        /// </summary>
        public static TreeViewItem ExtractTreeViewItem(Image plusIcon)
        {
            return (TreeViewItem)((Grid)plusIcon.Parent).Parent;
        }

        #endregion

        #region public static TreeViewItem ExtractTreeViewItem(TextBlock label)

        /// <summary>
        /// Uses the same two-level walk, starting from the label.
        /// </summary>
        public static TreeViewItem ExtractTreeViewItem(TextBlock label)
        {
            return (TreeViewItem)((Grid)label.Parent).Parent;
        }

        #endregion

        #region public static UIElement ImageText(string image, string text)

        /// <summary>
        /// If ClientUtility.ImageGet yields null for the name, the header gets no icon column.
        /// </summary>
        public static UIElement ImageText(string image, string text)
        {
            return AtlasUserControlHelper.ImageText(ClientUtility.ImageGet(image), text);
        }

        #endregion

        #region private static UIElement ImageText(BitmapImage image, string text)

        /// <summary>
        /// With an image, the icon stays in the default column 0 and the label goes in column 1.
        /// </summary>
        private static UIElement ImageText(System.Windows.Media.Imaging.BitmapImage image, string text)
        {
            Grid g = new Grid();

            RowDefinition rd = new RowDefinition();
            g.RowDefinitions.Add(rd);

            ColumnDefinition cd = new ColumnDefinition();

            // Without an image, no column is reserved for an icon.
            if (image != null)
            {
                cd.Width = GridLength.Auto;
                g.ColumnDefinitions.Add(cd);
                g.Children.Add(AtlasUserControlHelper.Icon(image));
            }

            // A fresh definition is created because one ColumnDefinition instance cannot be added
            // to a grid twice.
            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            g.ColumnDefinitions.Add(cd);
            TextBlock label = new TextBlock();
            // Padding and margin are read from the static fields at build time, so later
            // assignments to those fields affect only headers built afterwards.
            label.Padding = AtlasUserControlHelper.TreeViewItemLabelPadding;
            label.Text = text;
            label.Margin = AtlasUserControlHelper.TreeViewItemLabelMargin;
            g.Children.Add(label);
            Grid.SetColumn(label, 1);

            return g;
        }

        #endregion

        #region public static UIElement CheckBoxImageText(bool? selected, string image, string text, bool bold)

        public static UIElement CheckBoxImageText(bool? selected, string image, string text, bool bold)
        {
            return CheckBoxImageText(selected, ClientUtility.ImageGet(image), text, bold);
        }

        #endregion

        #region private static UIElement CheckBoxImageText(bool? selected, BitmapImage image, string text, bool bold)

        /// <summary>
        /// Column trace: the checkbox is in column 0. With an image, the icon is in column 1 and
        /// the label in column 2. Without one, the label is in column 1.
        /// </summary>
        private static UIElement CheckBoxImageText(bool? selected, System.Windows.Media.Imaging.BitmapImage image, string text, bool bold)
        {
            Grid g = new Grid();

            RowDefinition rd = new RowDefinition();
            g.RowDefinitions.Add(rd);

            ColumnDefinition cd = new ColumnDefinition();

            cd.Width = GridLength.Auto;
            g.ColumnDefinitions.Add(cd);
            CheckBox cb = new CheckBox();
            cb.IsChecked = selected;
            cb.VerticalAlignment = VerticalAlignment.Center;
            g.Children.Add(cb);
            // col holds the column of the last placed element, so the label always lands right
            // after whatever came before it.
            int col = 0;

            if (image != null)
            {
                cd = new ColumnDefinition();
                cd.Width = GridLength.Auto;
                g.ColumnDefinitions.Add(cd);
                Image icon = AtlasUserControlHelper.Icon(image);
                g.Children.Add(icon);
                col++;
                Grid.SetColumn(icon, col);
            }

            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            g.ColumnDefinitions.Add(cd);
            TextBlock label = new TextBlock();
            label.Padding = AtlasUserControlHelper.TreeViewItemLabelPadding;
            label.Text = text;
            // This margin equals the initial value of TreeViewItemLabelMargin but is not tied to
            // that field.
            label.Margin = new Thickness(2, 0, 0, 0);
            if (bold)
            {
                label.FontWeight = FontWeights.Bold;
            }

            g.Children.Add(label);
            col++;
            Grid.SetColumn(label, col);

            return g;
        }

        #endregion

        #region public static Image Icon(BitmapImage image)

        /// <summary>
        /// The fixed 16 by 16 size keeps every header row the same height, whatever the pixel size
        /// of the bitmap.
        /// </summary>
        public static Image Icon(System.Windows.Media.Imaging.BitmapImage image)
        {
            Image i = new Image();
            i.Height = i.Width = 16;
            i.Source = image;
            i.Margin = new Thickness(2, 0, 0, 0);
            return i;
        }

        #endregion

        #region public static List<AtlasUserControlField> FieldListFromAtlasQuery(System.Xml.XmlDocument xmlDoc)

        public static List<AtlasUserControlField> FieldListFromAtlasQuery(System.Xml.XmlDocument xmlDoc)
        {
            return new List<AtlasUserControlField>();
        }

        #endregion

        #region private static UIElement CheckBoxImageText(bool? selected, BitmapImage image, string text, bool bold, RoutedEventHandler ev)

        /// <summary>
        /// Uses the same layout as the handler-less overload, but subscribes ev to both Checked and
        /// Unchecked, so one handler sees every change to true or false. A change to the null state
        /// raises Indeterminate, which is not subscribed.
        /// </summary>
        private static UIElement CheckBoxImageText(bool? selected, System.Windows.Media.Imaging.BitmapImage image, string text, bool bold, RoutedEventHandler ev)
        {
            Grid g = new Grid();

            RowDefinition rd = new RowDefinition();
            g.RowDefinitions.Add(rd);

            ColumnDefinition cd = new ColumnDefinition();

            cd.Width = GridLength.Auto;
            g.ColumnDefinitions.Add(cd);
            CheckBox cb = new CheckBox();
            cb.IsChecked = selected;
            cb.Checked += ev;
            cb.Unchecked += ev;
            cb.VerticalAlignment = VerticalAlignment.Center;
            g.Children.Add(cb);
            int col = 0;

            if (image != null)
            {
                cd = new ColumnDefinition();
                cd.Width = GridLength.Auto;
                g.ColumnDefinitions.Add(cd);
                Image icon = AtlasUserControlHelper.Icon(image);
                g.Children.Add(icon);
                col++;
                Grid.SetColumn(icon, col);
            }

            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            g.ColumnDefinitions.Add(cd);
            TextBlock label = new TextBlock();
            label.Padding = AtlasUserControlHelper.TreeViewItemLabelPadding;
            label.Text = text;
            label.Margin = AtlasUserControlHelper.TreeViewItemLabelMargin;
            if (bold)
            {
                label.FontWeight = FontWeights.Bold;
            }

            g.Children.Add(label);
            col++;
            Grid.SetColumn(label, col);

            return g;
        }

        #endregion

        #region private static UIElement CheckBoxImageTextEditable(bool? selected, BitmapImage image, string text, bool bold, RoutedEventHandler ev)

        /// <summary>
        /// Column trace: checkbox 0, then the optional icon, then a collapsed TextBox, then a
        /// TextBlock holding the same text. With an image the columns are 0, 1, 2, 3; without one
        /// they are 0, 1, 2.
        /// </summary>
        private static UIElement CheckBoxImageTextEditable(bool? selected, System.Windows.Media.Imaging.BitmapImage image, string text, bool bold, RoutedEventHandler ev)
        {
            Grid g = new Grid();

            RowDefinition rd = new RowDefinition();
            g.RowDefinitions.Add(rd);

            ColumnDefinition cd = new ColumnDefinition();

            cd.Width = GridLength.Auto;
            g.ColumnDefinitions.Add(cd);
            CheckBox cb = new CheckBox();
            cb.IsChecked = selected;
            cb.Checked += ev;
            cb.Unchecked += ev;
            cb.VerticalAlignment = VerticalAlignment.Center;
            g.Children.Add(cb);
            int col = 0;

            if (image != null)
            {
                cd = new ColumnDefinition();
                cd.Width = GridLength.Auto;
                g.ColumnDefinitions.Add(cd);
                Image icon = AtlasUserControlHelper.Icon(image);
                g.Children.Add(icon);
                col++;
                Grid.SetColumn(icon, col);
            }

            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            g.ColumnDefinitions.Add(cd);
            TextBox txt = new TextBox();
            txt.Text = text;
            txt.Margin = new Thickness(0);
            // A collapsed element takes no width in its Auto column, so the header looks like the
            // non-editable one until the TextBox is made visible.
            txt.Visibility = Visibility.Collapsed;
            g.Children.Add(txt);
            col++;
            Grid.SetColumn(txt, col);

            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            g.ColumnDefinitions.Add(cd);
            TextBlock label = new TextBlock();
            label.Padding = AtlasUserControlHelper.TreeViewItemLabelPadding;
            label.Text = text;
            label.Margin = AtlasUserControlHelper.TreeViewItemLabelMargin;
            if (bold)
            {
                label.FontWeight = FontWeights.Bold;
            }

            g.Children.Add(label);
            col++;
            Grid.SetColumn(label, col);

            return g;
        }

        #endregion

        #region public static UIElement CheckBoxImageText(bool? selected, string image, string text, bool bold, RoutedEventHandler ev)

        /// <summary>
        /// Resolves the image name, then builds the header with ev wired to the checkbox.
        /// </summary>
        public static UIElement CheckBoxImageText(bool? selected, string image, string text, bool bold, RoutedEventHandler ev)
        {
            return CheckBoxImageText(selected, ClientUtility.ImageGet(image), text, bold, ev);
        }

        #endregion

        #region public static UIElement CheckBoxImageTextEditable(bool? selected, string image, string text, bool bold, RoutedEventHandler ev)

        /// <summary>
        /// Resolves the image name for the editable variant, whose TextBox ExtractHeaderTextBox can
        /// later find.
        /// </summary>
        public static UIElement CheckBoxImageTextEditable(bool? selected, string image, string text, bool bold, RoutedEventHandler ev)
        {
            return CheckBoxImageTextEditable(selected, ClientUtility.ImageGet(image), text, bold, ev);
        }

        #endregion

        #region public static TreeViewItem TreeViewItem(bool? selected, string image, string text, bool bold, RoutedEventHandler ev)

        /// <summary>
        /// Creates a checkbox node whose handler ev receives both Checked and Unchecked from the
        /// header CheckBox.
        /// </summary>
        public static TreeViewItem TreeViewItem(bool? selected, string image, string text, bool bold, RoutedEventHandler ev)
        {
            return new TreeViewItem
            {
                Header = AtlasUserControlHelper.CheckBoxImageText(selected, image, text, bold, ev)
            };
        }

        #endregion

        #region public static void AddTreeNodeToBranch(ItemCollection items, ItemsControl childNode)

        /// <summary>
        /// The node is detached first because WPF rejects adding an element that already has a
        /// logical parent to another ItemsControl.
        /// </summary>
        public static void AddTreeNodeToBranch(ItemCollection items, ItemsControl childNode)
        {
            AtlasUserControlHelper.ClearChildNodeParent(childNode); 
            items.Add(childNode);
        }

        #endregion

        #region public static void InsertTreeNodeToBranch(ItemCollection items, ItemsControl childNode, int index)

        /// <summary>
        /// The index is applied after the node is removed, so a move within one collection shifts
        /// positions. For example, with items [A,B,C], inserting A at 2 removes it to give [B,C],
        /// then inserts it to give [B,C,A].
        /// </summary>
        public static void InsertTreeNodeToBranch(ItemCollection items, ItemsControl childNode, int index)
        {
            AtlasUserControlHelper.ClearChildNodeParent(childNode);
            items.Insert(index, childNode);
        }

        #endregion

        #region public static void ClearChildNodeParent(ItemsControl childNode)

        /// <summary>
        /// Does nothing for a detached node. Otherwise the parent must be an ItemsControl such as a
        /// TreeView or TreeViewItem, or the as-cast yields null and the Items access throws.
        /// </summary>
        public static void ClearChildNodeParent(ItemsControl childNode)
        {
            if (childNode.Parent != null)
            {
                ItemCollection parentNodeItems = null;

                parentNodeItems = (childNode.Parent as ItemsControl).Items;

                parentNodeItems.Remove(childNode);
            }
        }

        #endregion

        #region public static string ExtractElementLabelContent(UIElement item)

        /// <summary>
        /// Performs the same last-TextBlock search as ExtractHeaderLabelContent, but takes the
        /// header Grid itself, such as the value returned by CheckBoxImageText before it is
        /// attached.
        /// </summary>
        public static string ExtractElementLabelContent(UIElement item)
        {
            string retVal = null;

            Grid header = (Grid)item;

            foreach (UIElement u in header.Children)
            {
                if (u is TextBlock)
                {
                    retVal = (u as TextBlock).Text.ToString();
                }                
            }

            return retVal;            
        }

        #endregion

        #region public static void ChangeIcon(TreeViewItem tvi, string iconName)

        /// <summary>
        /// Resolves the name through ClientUtility.IconGet and passes the resulting Image on as the
        /// replacement.
        /// </summary>
        public static void ChangeIcon(TreeViewItem tvi, string iconName)
        {
            ChangeIcon(tvi, ClientUtility.IconGet(iconName));
        }

        #endregion

        #region public static void ChangeIcon(TreeViewItem tvi, Image icon)

        /// <summary>
        /// Finds the index of the first Image child, replaces that child in place, and gives the
        /// new icon the same column. This relies on child order matching column order, which the
        /// builders keep. For a checkbox header, the checkbox is at 0 and the image at 1, so the
        /// position is 1. If there is no Image, the position ends equal to Children.Count and
        /// RemoveAt throws ArgumentOutOfRangeException.
        /// </summary>
        public static void ChangeIcon(TreeViewItem tvi, Image icon)
        {
            Grid header = (Grid)tvi.Header;
            int imagePosition = 0;
            foreach (UIElement u in header.Children)
            {
                if (u is Image)
                {
                    break;
                }

                imagePosition++;
            }

            header.Children.RemoveAt(imagePosition);
            header.Children.Insert(imagePosition, icon);
            Grid.SetColumn(icon, imagePosition);
        }

        #endregion

        #region public static void SetTreeViewExpandedState(ItemCollection childItems, bool isExpanded)

        /// <summary>
        /// Goes depth-first through every level. Every entry must be a TreeViewItem, or the foreach
        /// cast throws. Descendants of a collapsed node still get the state, so they show expanded
        /// when it is reopened.
        /// </summary>
        public static void SetTreeViewExpandedState(ItemCollection childItems, bool isExpanded)
        {
            // recursively call set the expansion state
            foreach (TreeViewItem item in childItems)
            {
                item.IsExpanded = isExpanded;
                AtlasUserControlHelper.SetTreeViewExpandedState(item.Items, isExpanded);
            }
        }

        #endregion

        #region public static Grid CreateGridFromElements(params UIElement[] elements)
        /// <summary>
        /// Create a grid from a list of UI Elements
        /// </summary>
        public static Grid CreateGridFromElements(params UIElement[] elements)
        {
            // Each element gets its own column with the default star width, so n elements share
            // the width equally and element i sits in column i. For example, three elements occupy
            // columns 0, 1 and 2, each one third wide. An empty array gives an empty Grid.
            Grid retVal = new Grid();
            foreach (UIElement element in elements)
            {
                retVal.ColumnDefinitions.Add(new ColumnDefinition());
                retVal.Children.Add(element);
                Grid.SetColumn(element, retVal.ColumnDefinitions.Count - 1);
            }

            return retVal;
        }
        #endregion

        /// <summary>
        /// These fields are public and not readonly. Thickness is a struct, so each builder copies
        /// the current value when it runs.
        /// </summary>
        public static Thickness TreeViewItemLabelPadding = new Thickness(2);
        public static Thickness TreeViewItemLabelMargin = new Thickness(2, 0, 0, 0);
        public static Thickness TreeViewItemImageMargin = new Thickness(2, 0, 0, 0);
    }
}
