/*
 * Asks the host for a reference value and returns it prefixed with "=". If the host provides a
 * reference list, a range selection dialog opens with the current text minus "="; otherwise the
 * host's RefEdit callback is used with a localized label. An empty result, including when RefEdit
 * is absent, returns an empty string.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public static class ReferenceHelper
    {
        private const string CRITERIA_PREFIX = "=";

        public static string PerformReferenceEdit(AtlasUserControlBase _host, string currentText, string fieldLabel)
        {
            NameValueNodeClass refList = null;

            if (_host.RefList != null)
            {
                refList = _host.RefList();
            }

            var strRetVal = string.Empty;

            if (refList != null)
            {
                // Replace strips every "=" in the text, not only a leading one.
                var frmRange = new frmRangeSelection(_host, refList, currentText.Replace(CRITERIA_PREFIX, string.Empty));
                frmRange.ShowDialog();
                strRetVal = frmRange.SelectedRange;
            }
            else
            {
                var lblText = AtlasLabelResource.GetLabel("@LBL124");
                if (_host.RefEdit == null)
                {
                    strRetVal = string.Empty;
                }
                else
                {
                    strRetVal = _host.RefEdit(lblText, fieldLabel);
                }
            }

            var newRetVal = string.Empty;
            if (!strRetVal.Equals(string.Empty))
            {
                newRetVal = CRITERIA_PREFIX + strRetVal;
            }

            return newRetVal;
        }
    }
}
