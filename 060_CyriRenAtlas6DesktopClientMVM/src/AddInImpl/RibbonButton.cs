/*
 * Bindable ribbon button whose IsEnabled and IsVisible start true and raise change notifications
 * through MvvmLight's Set. Invoke raises Clicked and does nothing when no handler is attached.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.MVM.AddInImpl
{
    public class RibbonButton:ViewModelBase, IAddInButton
    {
        private Boolean _isEnabled = true;
        private Boolean _isVisible = true;

        public Boolean IsEnabled
        {
            get { return _isEnabled; }
            set { Set(() => IsEnabled, ref _isEnabled, value); }
        }

        public Boolean IsVisible
        {
            get { return _isVisible; }
            set { Set(() => IsVisible, ref _isVisible, value); }
        }

        public event Action Clicked;

        public void Invoke()
        {
            Clicked?.Invoke();
        }

        /// <summary>
        /// A new RelayCommand is built on every read; its CanExecute reads IsEnabled at the time it
        /// is asked.
        /// </summary>
        public RelayCommand InvokeCommand
        {
            get
            {
                return new RelayCommand(()=>Invoke(), () => IsEnabled);
            }
        }
    }
}
