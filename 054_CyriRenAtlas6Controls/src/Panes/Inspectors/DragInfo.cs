using System.Windows;
using System.Windows.Controls;

namespace CyriRen.Atlas6.Controls.Panes.Inspectors
{
    /// <summary>
    /// What a dragged list item carries: the item's container, the list it came from and its index
    /// there when the drag began.
    /// </summary>
    public class DragInfo
    {
        public DragInfo(int sourceIndex)
        {
            SourceIndex = sourceIndex;
        }

        public ItemsControl ListBox { get; set; }

        public FrameworkElement SourceItem { get; set; }

        public int SourceIndex { get; set; }
    }
}
