// Stand-in for Telerik UI for WPF grid (Telerik.Windows.Controls.GridView): the grid's grouping,
// column reordering and current cell events, and its clipboard and export options.
using System;
using System.ComponentModel;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public enum GroupingEventAction
    {
        Place,
        Remove,
        Move
    }

    /// <summary>
    /// This stub has only Csv, Html and Text, while Telerik's ExportFormat also has ExcelML.
    /// </summary>
    public enum ExportFormat
    {
        Csv,
        Html,
        Text
    }

    public class GridViewExportOptions
    {
        public ExportFormat Format { get; set; }

        public bool ShowColumnHeaders { get; set; }

        public bool ShowColumnFooters { get; set; }

        public bool ShowGroupFooters { get; set; }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    [Flags]
    public enum GridViewClipboardCopyMode
    {
        None = 0,
        Cells = 1,
        Header = 2,
        Footer = 4,
        All = Cells | Header | Footer
    }

    public class ColumnGroupDescriptor : IGroupDescriptor
    {
        public GridViewColumn Column { get; set; }
    }

    public class GridViewGroupingEventArgs : CancelEventArgs
    {
        public IGroupDescriptor GroupDescriptor { get; set; }

        public int? Index { get; set; }

        public GroupingEventAction Action { get; set; }
    }

    public class ColumnReorderingEventArgs : CancelEventArgs
    {
        public GridViewColumn Column { get; set; }

        public int NewDisplayIndex { get; set; }
    }

    public class GridViewCurrentCellChangedEventArgs : EventArgs
    {
        public GridViewCellBase NewCell { get; set; }
    }
}
