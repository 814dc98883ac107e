// Stand-in for Telerik UI for WPF grid (Telerik.Windows.Controls.GridView): cells and rows of the
// grid: a cell knows its column and row, a group footer row its group and grid.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRowItem : Control
    {
        public GridViewDataControl GridViewDataControl { get; set; }
    }

    public class GridViewGroupFooterRow : GridViewRowItem
    {
        public object Group { get; set; }
    }

    public class GridViewCellBase : ContentControl
    {
        public GridViewColumn Column { get; set; }

        public GridViewRowItem ParentRow { get; set; }
    }

    public class GridViewGroupFooterCell : GridViewCellBase
    {
    }
}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.GridView;

    public class GridViewCell : GridViewCellBase
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(GridViewCell), new PropertyMetadata());

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
