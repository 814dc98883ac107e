/*
 * Represents one selectable upload type in the new-upload options list, exposing its display label
 * and reporting selection to its owner. When IsSelected actually changes to true, the node calls
 * SelectedCallback with itself, which lets the owner deselect the other nodes. Turning a node off
 * only raises the property change.
 */
using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewOptions
{
    public class NewUploadTypeNode : ViewModelBase
    {
        private bool _isSelected;
        public NewUploadTypeNode(NewUploadType type, Action<NewUploadTypeNode> selectedCallback)
        {
            Type = type;
            SelectedCallback = selectedCallback;
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Set returns whether the stored value changed, so assigning the current value
                // raises nothing and never calls back.
                var changed = Set(() => IsSelected, ref _isSelected, value);

                if (changed)
                {
                    if (value)
                    {
                        SelectedCallback(this);
                    }
                }
            }
        }

        public NewUploadType Type { get; set; }
        public Action<NewUploadTypeNode> SelectedCallback { get; set; }

        public string Label
        {
            get
            {
                // The display text comes from AtlasLabel.Instance. A Type outside the five listed
                // values throws ArgumentOutOfRangeException.
                switch (Type)
                {
                    case NewUploadType.Append:
                        return AtlasLabel.Instance.UploadAppend;
                    case NewUploadType.Update:
                        return AtlasLabel.Instance.UploadUpdate;
                    case NewUploadType.FindReplace:
                        return AtlasLabel.Instance.UploadFindNReplace;
                    case NewUploadType.Journal:
                        return AtlasLabel.Instance.UploadJournalUpload;
                    case NewUploadType.Batch:
                        return AtlasLabel.Instance.UploadBatch;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
