/*
 * Represents one share option on the share-snippet page as a label and a selection flag, and tells
 * its owner through a callback when the option is selected.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class ShareSnippetModeViewModel : ViewModelBase
    {
        private bool _isSelected;

        public string Label { get; set; }
        public Action<ShareSnippetModeViewModel> OnCheckedCallback { get; set; }

        public ShareSnippetModeViewModel(string label, Action<ShareSnippetModeViewModel> OnCheckedCallback)
        {
            Label = label;
            this.OnCheckedCallback = OnCheckedCallback;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Set returns false when the value is unchanged, so the callback fires only on a
                // real switch from false to true.
                if (Set(() => IsSelected, ref _isSelected, value))
                {
                    if (value) OnCheckedCallback.Invoke(this);
                }
            }
        }
    }
}
