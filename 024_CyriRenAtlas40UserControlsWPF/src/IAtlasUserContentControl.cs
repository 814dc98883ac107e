using System.Collections.Generic;
using DevComponents.WpfRibbon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// The kinds of content control a task pane holds, one pane each.
    /// </summary>
    public enum AtlasContentControlType
    {
        About,
        AIControlProperties,
        BatchRuntime,
        BatchTaskDesigner,
        BatchTaskSelection,
        Calculation,
        ColumnSelection,
        Confirmation,
        DataSource,
        DataUpload,
        JournalHeaderDataSource,
        JournalHeaderDataUpload,
        Label,
        Lookup,
        LookupDataview,
        Navigator,
        OutputOption,
        OutputOptionBalance,
        OutputOptionSimpleListReport,
        Properties,
        RangeField,
        SavedQuery,
        SimpleListReport,
        Snapshot,
        SnapshotDataview,
        SnapshotDataview0,
        SnapshotDataview1,
        SnapshotDataview2,
        SnapshotDataview3,
        SnapshotDataview4
    }

    /// <summary>
    /// A content control shown as one pane of a task pane's navigation pane.
    /// </summary>
    public interface IAtlasUserContentControl
    {
        string Title { get; set; }

        AtlasContentControlType ContentType { get; set; }

        int IPanel { get; set; }

        PaneItem PaneItem { get; set; }

        void DisplayHostQueryType();

        void UpdateQuery(Query query);

        void FieldSelectionChange(List<AtlasUserControlField> selectedFields);

        void QueryUpdated(Query query);

        void ContentRefresh();
    }
}

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// What a task pane is hosted in.
    /// </summary>
    public enum HostTypes
    {
        Worksheet
    }
}

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// A pane that shows the data of a snapshot's query.
    /// </summary>
    public interface IAtlasContentControlDataview
    {
        Dataview Dataview { get; set; }

        Query Query { get; set; }
    }
}
