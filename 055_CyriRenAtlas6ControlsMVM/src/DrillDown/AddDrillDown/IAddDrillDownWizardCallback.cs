/*
 * Callbacks a drill-down wizard uses to add or remove a drill-down on a ContextInfo and to show a
 * popup.
 */
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public interface IAddDrillDownWizardCallback
    {
        void OnContextDrillDownRemoved(ContextInfo context);
        void AddDrillDownToContext(ContextInfo context);
        void ShowPopup(ShowDialogParameter parameter);
    }
}
