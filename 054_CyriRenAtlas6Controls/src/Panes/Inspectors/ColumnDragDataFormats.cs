namespace CyriRen.Atlas6.Controls.Panes.Inspectors
{
    /// <summary>
    /// Data formats of dragged columns, one per list a column can come from, so a list can tell
    /// where a dropped column started.
    /// </summary>
    public static class ColumnDragDataFormats
    {
        public const string OutputColumn = "OutputColumn";
        public const string GroupColumn = "GroupColumn";
        public const string TopColumn = "TopColumn";
        public const string SideColumn = "SideColumn";
        public const string ValueColumn = "ValueColumn";
    }
}
