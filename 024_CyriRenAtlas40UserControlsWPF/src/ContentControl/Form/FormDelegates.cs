using System.Collections.Generic;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// Applies the fields chosen in the add/remove fields dialog under the report detail node.
    /// </summary>
    public delegate void FrmAddRemoveFieldApply(List<ReportTreeViewItem> selectedFields, ReportTreeViewItem reportDetailNode);

    /// <summary>
    /// Applies the criteria built in the range lookup dialog.
    /// </summary>
    public delegate void frmRangeLookupApply(string criteria);
}
