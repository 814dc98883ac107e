// Stand-in for Telerik UI for WPF grid (Telerik.Windows.Controls.GridView): a grid column, a
// logical child of its grid so it takes the grid's DataContext and resources; a bound column
// shows the value its DataMemberBinding names.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(GridViewColumn), new PropertyMetadata());

        public static readonly DependencyProperty CellStyleProperty =
            DependencyProperty.Register("CellStyle", typeof(Style), typeof(GridViewColumn), new PropertyMetadata());

        public GridViewColumn()
        {
            AggregateFunctions = new Collection<AggregateFunction>();
            IsVisible = true;
        }

        public object Header { get; set; }

        public object Footer { get; set; }

        public bool IsVisible { get; set; }

        public int DisplayIndex { get; set; }

        public DataTemplateSelector GroupFooterTemplateSelector { get; set; }

        public Collection<AggregateFunction> AggregateFunctions { get; private set; }
    }

    public class GridViewBoundColumnBase : GridViewColumn
    {
        public Binding DataMemberBinding { get; set; }

        public string DataFormatString { get; set; }

        public TextDecorationCollection TextDecorations { get; set; }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase
    {
    }
}
