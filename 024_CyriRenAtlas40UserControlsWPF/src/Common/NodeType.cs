namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// The kinds of node in a report layout tree (title, groups, details, totals, cross-tab
    /// column basis, TopN basis) and in the field trees.
    /// </summary>
    public enum NodeType
    {
        // 0: the top-level "Totals" node.
        Totals,
        Blank,
        Text,
        LeafNode,
        Managed,
        ReportTitle,
        ReportGroup,
        NewGroup,
        ReportDetail,
        ReportGroupTotal,
        ReportTotal,
        Aggregation,
        ColumnBasis,
        ColumnBasisChild,
        CrossTabReportGroupTotal,
        CrossTabReportTotal,
        TopNBasis
    }
}
