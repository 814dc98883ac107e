/*
 * Pivot-table report control that keeps all of the cross-tab control's behaviour and only changes
 * the query type to PivotTableReport once the base constructor has run.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlPivotTableReport : AtlasUserControlCrossTab
    {
        public AtlasUserControlPivotTableReport(AIState aiState)
            : base(aiState)
        {
            QueryType = AtlasCommon.QueryType.PivotTableReport;
        }
    }
}
