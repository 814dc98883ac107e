/*
 * Dialog that edits one query attribute, the disable-validation flag, through a checkbox. OK
 * applies the change and closes, Apply writes it without closing, and Close leaves the query as it
 * was at the last apply.
 */
using System.Windows;
using System.Windows.Controls;

using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public partial class UploadQueryProperties : frmBase
    {
        private readonly Query _query;

        public UploadQueryProperties() { InitializeComponent(); }
        public UploadQueryProperties(Query query, AtlasUserControlBase host)
            : base(host)
        {
            InitializeComponent();
            Location();
            _query = query;

            // A missing attribute reads as unchecked. A present value must parse as a bool, either
            // "True" or "False" in any case, or bool.Parse throws.
            chkDisableValidation.IsChecked = _query.Attributes.ContainsKey(AtlasQueryAttributeName.DisableQueryValidation) && bool.Parse(_query.Attributes[AtlasQueryAttributeName.DisableQueryValidation]);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
            Close();
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ApplyChanges()
        {
            // Stored as "True" or "False" through bool.ToString, which the constructor's
            // bool.Parse reads back.
            _query.Attributes[AtlasQueryAttributeName.DisableQueryValidation] = chkDisableValidation.IsChecked.Value.ToString();
        }
    }
}
