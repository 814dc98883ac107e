/*
 * Wraps a caller-supplied action in a bindable command with no can-execute condition. The action
 * must not be null, because it is invoked directly each time the command executes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    public class OutputViewModel : ViewModelBase
    {
        private readonly Action _actionCallback;

        public OutputViewModel(Action actionCallback)
        {
            _actionCallback = actionCallback;
            InvokeActionCallbackCommand = new RelayCommand(InvokeActionCallback);
        }

        public RelayCommand InvokeActionCallbackCommand
        {
            get; private set;
        }

        private void InvokeActionCallback()
        {
            _actionCallback.Invoke();
        }
    }
}
