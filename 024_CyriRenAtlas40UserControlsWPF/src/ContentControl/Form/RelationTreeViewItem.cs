/*
 * A tree item for one relation of a parent data source. It holds the relation's table and name and
 * shows a plus image next to the relation name. The image swaps on hover, and a mouse press on it
 * raises RelationClicked. Instances come only from Create, which returns null unless the relation
 * has both a Name and a Table attribute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// RelationTreeViewItem.
    /// This handles the relations and the data sources which the labels value can be extracted from.
    /// </summary>
    internal class RelationTreeViewItem : TreeViewItem
    {
        #region MEMBER DECLARATION
        /// <summary>
        /// Images used for Plussign of the treeview
        /// </summary>
        private static BitmapImage IMG_NORMAL = ClientUtility.ImageGet("FieldPlus");
        /// <summary>
        /// Loaded once and shared by every instance, rather than once per tree item.
        /// </summary>
        private static BitmapImage IMG_HOVER = ClientUtility.ImageGet("FieldPlusMouseOver");
        /// <summary>
        /// Relation object of AX
        /// </summary>
        private AxRelation _relation;
        #endregion

        #region ROUTED EVENT
        /// <summary>
        /// Raised with this item as sender and the image's MouseButtonEventArgs as arguments, so
        /// handlers can read Relation and ParentDataSource from the sender.
        /// </summary>
        public event RoutedEventHandler RelationClicked;
        #endregion

        #region PROPERTIES
        public AxRelation Relation 
        {
            get { return _relation; }
            // Copies the relation's Table and Name attributes into DataSourceName and
            // RelationName, keeping the three properties consistent.
            set 
            { 
                _relation = value;
                DataSourceName = _relation.Attributes["Table"];
                RelationName = _relation.Attributes["Name"]; 
            }
        }

        public CyriRen.Atlas40.AtlasCommon.Type.DataSource ParentDataSource { get; set; }

        public string DataSourceName { get; set; }

        public string RelationName { get; set; }
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Factory method to create an instance of RelationTreeViewItem based on 
        /// the AX Relation.
        /// </summary>
        public static RelationTreeViewItem Create(AxRelation relation, AtlasCommon.Type.DataSource parentDataSource)
        {
            // Callers must check for null: a relation missing either attribute gets no item,
            // because the Relation setter reads both.
            RelationTreeViewItem tiv = null;

            if (relation.Attributes.ContainsKey("Name") && relation.Attributes.ContainsKey("Table"))
            {
                tiv = new RelationTreeViewItem(relation, parentDataSource);
            }

            return tiv;
        }
        /// <summary>
        /// Constructor of RelationTreeViewItem
        /// </summary>
        private RelationTreeViewItem(AxRelation relation, AtlasCommon.Type.DataSource parentDataSource)
        {
            // Set first, because the setter fills the name properties and the label below reads
            // Relation.
            Relation = relation;
            ParentDataSource = parentDataSource;

            #region Plussign image section
            // Image..plus sign
            Image plusImage = new Image();
            plusImage.Source = IMG_NORMAL;
            plusImage.MouseEnter += ((object img, MouseEventArgs ev) =>
            {
                plusImage.Source = IMG_HOVER;
            });
            plusImage.MouseLeave += ((object img, MouseEventArgs ev) =>
            {
                plusImage.Source = IMG_NORMAL;
            });
            // Fires on any mouse button press over the image, not only on the item's label.
            plusImage.MouseDown += ((object img, MouseButtonEventArgs ev) =>
            {
                if (RelationClicked != null)
                    RelationClicked(this, ev);
            });

            plusImage.Margin = AtlasUserControlHelper.TreeViewItemImageMargin;
            plusImage.Cursor = Cursors.Hand;
            #endregion

            // TextBlock..label
            TextBlock block = new TextBlock()
            {
                Text = Relation.Attributes["Name"],
                Margin = AtlasUserControlHelper.TreeViewItemLabelMargin,
                Padding = AtlasUserControlHelper.TreeViewItemLabelPadding
            };
            // Header
            this.Header = AtlasUserControlHelper.CreateGridFromElements(
                new UIElement[] { plusImage, block }
            );
        }
        #endregion
    }
}
