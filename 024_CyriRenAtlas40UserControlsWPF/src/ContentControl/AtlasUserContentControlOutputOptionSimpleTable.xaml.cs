/*
 * Narrows the inherited report column-selection tree to its report-detail branch: each time the
 * control becomes visible, the base visibility handling runs, then every other top-level node is
 * disabled and collapsed and the detail node is stored. Query updates are forwarded unchanged to
 * the base.
 */
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class AtlasUserContentControlOutputOptionSimpleTable : AtlasUserContentControlReportColumnSelection
    {
        ReportTreeViewItem fieldList;
        public AtlasUserContentControlOutputOptionSimpleTable(AtlasUserControlBase host) : base(host)
        {
            IsVisibleChanged += AtlasUserContentControlBase_IsVisibleChanged;
            UpdateQuery += AtlasUserContentControlColumnSelection_UpdateQuery;
        }

        protected override void AtlasUserContentControlBase_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // When the control is hidden nothing runs, so nodes disabled earlier stay disabled
            // until the next show.
            if (IsVisible)
            {
                base.AtlasUserContentControlBase_IsVisibleChanged(sender, e);
                foreach (ReportTreeViewItem node in treeView.Items)
                {
                    if (node.ReportNodeType == NodeType.ReportDetail)
                    {
                        // If several top-level nodes are report-detail nodes, the last one in item
                        // order is kept.
                        fieldList = node;
                    }
                    else
                    {
                        node.IsEnabled = false;
                        node.IsExpanded = false;
                    }

                }
            }
        }

        protected void AtlasUserContentControlColumnSelection_UpdateQuery(Query query)
        {
            base.AtlasUserContentControlColumnSelection_UpdateQuery(query);
        }

    }
}
