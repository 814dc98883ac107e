/*
 * A TreeView whose rows can be laid out in columns, as a ListView with a GridView does. Items are
 * always wrapped in plain TreeViewItem containers, and each instance gets its own column
 * collection for its item templates.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks
{
    /// <remarks>
    /// ListView-like control with TreeView-like behavior.
    /// </remarks>
    public class TreeListView : TreeView
    {
        public TreeListView()
        {
            // The registered default is null, so each instance creates its own collection here
            // instead of sharing one.
            Columns = new GridViewColumnCollection();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already TreeViewItems are used directly, and any other item gets a
            // new container.
            return item is TreeViewItem;
        }

        /// <summary>
        /// Works just like the 'View' property of a ListView control.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof (GridViewColumnCollection), typeof (TreeListView),
                                        new UIPropertyMetadata(null));

        public GridViewColumnCollection Columns
        {
            get { return (GridViewColumnCollection) GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }
    }
}
