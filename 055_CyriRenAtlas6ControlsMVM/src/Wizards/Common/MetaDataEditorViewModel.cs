/*
 * Backs an editor for MetaDataViewModel that lets the user choose a file whose full path becomes
 * MetaData.ExternalLink.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Common
{
    public class MetaDataEditorViewModel  : ViewModelBase
    {
        public MetaDataEditorViewModel( IAtlasController atlas, MetaDataViewModel metaData)
        {
            Atlas = atlas;
            MetaData = metaData;
        }

        private IAtlasController Atlas { get; set; }
        public MetaDataViewModel MetaData { get; set; }

        public RelayCommand PickExternalFileCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A null result leaves ExternalLink unchanged. Any exception from the
                        // dialog or the assignment is shown through the controller instead of
                        // escaping the command.
                        var result = Atlas.View.ShowOpenDialog("Select a file", "All files (*.*)|*.*");
                        if (result != null)
                        {
                            MetaData.ExternalLink = result.FullName;
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to pick file for external link", ex);
                    }
                });
            }
        }
    }
}
