/*
 * A wizard step whose Content is meant to be an upload field selector. FieldSelector casts that
 * content and returns null when the content is of any other type.
 */
using CyriRen.Atlas6.Controls.MVM.Uploads.UploadFieldSelector;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard
{
    public class UploadFieldWizardItem : QueryWizardItem
    {
        public UploadFieldWizardItem(Wizard wizard)
            : base(wizard)
        {
            
        }
        public UploadFieldSelectorViewModel FieldSelector
        {
            get { return Content as UploadFieldSelectorViewModel; }
        }
    }
}
