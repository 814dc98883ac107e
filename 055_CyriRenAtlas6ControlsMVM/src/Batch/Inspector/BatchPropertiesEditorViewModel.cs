/*
 * Holds the batch task's editable title and metadata for the properties dialog. The inspector
 * fills both when it loads a task and reads them back when it builds a BatchTask to save.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class BatchPropertiesEditorViewModel : ViewModelBase
    {
        private string _title;

        public BatchPropertiesEditorViewModel(IAtlasController atlas)
        {
            MetaData = new MetaDataViewModel();

            // The editor gets this same MetaDataViewModel instance, so its edits land in MetaData.
            // Assigning a new MetaData later leaves the editor holding the earlier one.
            MetaDataEditor = new MetaDataEditorViewModel(atlas, MetaData);
        }

        public MetaDataViewModel MetaData { get; set; }

        public MetaDataEditorViewModel MetaDataEditor { get; set; }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                Set(() => Title, ref _title, value);
            }
        }

        static public BatchPropertiesEditorViewModel Sample
        {
            get
            {
                return new BatchPropertiesEditorViewModel(null);
            }
        }
    }
}
