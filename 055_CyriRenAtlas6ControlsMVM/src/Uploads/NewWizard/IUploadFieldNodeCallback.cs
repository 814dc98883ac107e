using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard
{
    public interface IUploadFieldNodeCallback
    {
        /// <summary>
        /// Field nodes read the shared application state and controller.
        /// </summary>
        ApplicationState State { get; }
        IAtlasController Atlas { get; }
        /// <summary>
        /// On Add Field.
        /// </summary>
        /// <param name="field">Field.</param>
        void OnAddField(UploadFieldNode field);
        /// <summary>
        /// On Remove field.
        /// </summary>
        /// <param name="field">Field.</param>
        void OnRemoveField(UploadFieldNode field);
        /// <summary>
        /// On Browse main table.
        /// </summary>
        /// <param name="field">Field.</param>
        void OnBrowseMainTable(UploadFieldNode field);
        /// <summary>
        /// On Edit Properties field.
        /// </summary>
        /// <param name="field">Field.</param>
        void OnEditProperties(UploadFieldNode field);
    }
}
