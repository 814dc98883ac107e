/*
 * Builds the base field add/remove form, then swaps its grid content for a filter control made
 * from the same arguments, except the host.
 */
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using System.Windows.Controls;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class AddRemoveFilter : AddRemoveField
    {
        public AddRemoveFilter(ClientServiceResilientProxy client, DataSource dataSource, ReportTreeViewItem reportDetailNode, AtlasUserControlBase host, bool isShowFieldGroups, bool isFilter)
            : base(client, dataSource, reportDetailNode, host, isShowFieldGroups, isFilter)
        {
            // Removes whatever the base constructor placed in the grid, so only the filter control
            // is shown.
            gridMain.Children.Clear();
            
            AddRemoveFieldControl = new AddRemoveFilterControl(client, dataSource, reportDetailNode, isShowFieldGroups, isFilter);
            gridMain.Children.Add(AddRemoveFieldControl);
        }
    }
}
