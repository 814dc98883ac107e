/*
 * Snapshot-only runtime host: it fills RunTimeControl with five generic dataview controls, one per
 * snapshot slot, and has no lookup pane. RefreshControl can later replace these controls by
 * snapshot type.
 */
#region

using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

#endregion

namespace CyriRen.Atlas40.UserControlsWPF
{
    public partial class AtlasUserControlSnapshotDataview
    {
        #region "@constructCnt"

        public AtlasUserControlSnapshotDataview()
        {
            InitializeComponent();

            this.Content = MainGrid;
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview0, new AtlasUserContentControlDataview(this));
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview1, new AtlasUserContentControlDataview(this));
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview2, new AtlasUserContentControlDataview(this));
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview3, new AtlasUserContentControlDataview(this));
            this.RunTimeControl.Add(AtlasContentControlType.SnapshotDataview4, new AtlasUserContentControlDataview(this));


            // Called only after all five slots are in RunTimeControl, so the host builds a pane
            // for each.
            ContentControlAdd(this.RunTimeControl);
        }
        #endregion
    }
}
