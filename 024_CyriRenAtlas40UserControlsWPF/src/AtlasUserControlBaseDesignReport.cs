using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Base of the report designers (list, summary, cross-tab, pivot): data source, range,
    /// report column selection and snapshot panes. Summary designers replace the column
    /// selection pane after this constructor runs.
    /// </summary>
    public class AtlasUserControlBaseDesignReport : AtlasUserControlBaseDesign
    {
        public AtlasUserControlBaseDesignReport(AIState aiState)
            : base(aiState)
        {
            DesignControl.Add(AtlasContentControlType.DataSource, new AtlasUserContentControlDataSource(this));
            DesignControl.Add(AtlasContentControlType.RangeField, new AtlasUserContentControlRangeField(this));
            DesignControl.Add(AtlasContentControlType.ColumnSelection, new AtlasUserContentControlReportColumnSelection(this));
            DesignControl.Add(AtlasContentControlType.Snapshot, new AtlasUserContentControlSnapshot(this));

            ContentControlAdd(DesignControl);

            ((AtlasUserContentControlDataSource)DesignControl[AtlasContentControlType.DataSource]).LoadSavedQuery +=
                new AtlasUserContentControlSavedQueryLoadSavedQuery(AtlasUserControlBaseDesign_LoadSavedQuery);
            ((AtlasUserContentControlDataSource)DesignControl[AtlasContentControlType.DataSource]).LoadDataSource +=
                new AtlasUserContentControlDataSourceLoadDataSource(AtlasUserControlBaseDesign_LoadDataSource);
        }
    }
}
