/*
 * Holds a popup's open state and arbitrary content, and runs CloseAction when the popup is closed.
 */
using System;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Common
{
    public class PopupViewModel : ViewModelBase
    {
        public Action CloseAction { get; set; }

        private bool _isOpen;
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                Set(() => IsOpen, ref _isOpen, value);
                // Runs on every assignment of false, even when the popup was already closed,
                // because the result of Set is not checked.
                if(value == false && CloseAction != null)
                {
                    CloseAction();
                }
            }
        }

        private object _content;
        public object Content
        {
            get { return _content; }
            set { Set(() => Content, ref _content, value); }
        }
    }
}
