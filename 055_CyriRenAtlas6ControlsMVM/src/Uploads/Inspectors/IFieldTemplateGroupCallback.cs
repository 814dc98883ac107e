/*
 * Host services for an upload field template group: controller, add-more navigation and popups,
 * plus field actions. Browsing the main table takes only the field, while editing properties,
 * removing and adding also take the template group.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Inspectors
{
    /// <summary>
    /// Field Template Group Callback.
    /// </summary>
    public interface IFieldTemplateGroupCallback
    {
        IAtlasController Atlas { get; }

        Navigation AddMoreNavigation { get; }

        void OnBrowseMainTable(NewField field);

        void OnEditProperties(UploadFieldTemplateGroup template, UploadFieldNode field);

        void ShowPopup(ShowDialogParameter parameter);

        void RemoveField(UploadFieldTemplateGroup template, NewField field);

        void AddFieldFromAddMore(UploadFieldTemplateGroup template, NewField field);
    }
}
