/*
 * Wraps one upload field for runtime entry. The constructor creates a value editor for each value
 * in the field's upload properties. Each editor gets this node's OnPick, which picks a range
 * through the controller, and the caller's lookup action. BrowseExternalCommand opens the field's
 * external link and is enabled only while that link is non-empty.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Runtime
{
    public class UploadRuntimeFieldNode : ViewModelBase
    {
        private readonly List<UploadValueEditor> _values = new List<UploadValueEditor>();
        public UploadRuntimeFieldNode(NewField field, IAtlasController atlas, Action<UploadValueEditor> onLookup)
        {
            Field = field;
            Atlas = atlas;
            // One editor per value, in the order the field's upload properties hold them.
            foreach (var value in Field.UploadProperties.Values)
            {
                Values.Add(
                    new UploadValueEditor(Field, value, atlas, OnPick, onLookup));
            }
        }
        public NewField Field { get; set; }
        public IAtlasController Atlas { get; set; }

        public List<UploadValueEditor> Values => _values;

        public RelayCommand BrowseExternalCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Starts the link text as a process; any failure is reported through Atlas
                        // rather than thrown.
                        System.Diagnostics.Process.Start(Field.UploadProperties.MetaData.ExternalLink);
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to browse external link", e);
                    }
                }, () => !string.IsNullOrEmpty(Field.UploadProperties.MetaData.ExternalLink));
            }
        }

        /// <summary>
        /// Passes the picked text to the editor's callback without checking it, so an empty or null
        /// pick is forwarded as-is.
        /// </summary>
        private void OnPick(string title, Action<string> pickcallback)
        {
            string value = Atlas.Core.PickRange(title);
            pickcallback.Invoke(value);
        }
    }
}
