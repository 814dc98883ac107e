/*
 * Dialog view model that lists LicenseWrapper items and passes the selected one, along with a
 * context object from the caller, to a callback. OkCommand is enabled only while some item has
 * IsSelected. The double-click command runs the same SaveAndClose without that check. A true
 * result from the callback sends CloseModalWindow, while false leaves the dialog open. Exceptions
 * are written to the event log and sent as an Error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class UnassignedServicesViewModel : ViewModelBase
    {
        private List<LicenseWrapper> _availableLicenses;
        /// <summary>
        /// Receives the chosen license and _contextObject. Returning true closes the dialog.
        /// </summary>
        private readonly Func<LicenseWrapper, object, bool> _okCallback;
        private object _contextObject;

        public UnassignedServicesViewModel(List<LicenseWrapper> licenses, Func<LicenseWrapper, object, bool> okCallback, object contextObject)
        {
            _availableLicenses = licenses;
            _contextObject = contextObject;
            _okCallback = okCallback;
            OkCommand = new RelayCommand(SaveAndClose, CanSaveAndClose);

            // Has no CanExecute, so a double-click can arrive with nothing selected. That is why
            // SaveAndClose checks again and shows a message box.
            ItemDoubleClickCommand = new RelayCommand(SaveAndClose);
        }

        private bool CanSaveAndClose()
        {
            return _availableLicenses.FirstOrDefault(i => i.IsSelected) != null;
        }


        private void SaveAndClose()
        {
            //Make sure cursor is back to normal after this method is called even if an expection is thrown. Therefore using statement
            using (WaitCursor waitCursor = new WaitCursor(this))
            {
                try
                {
                    // If several items are flagged, the first one in list order is used.
                    var selected = _availableLicenses.FirstOrDefault(i => i.IsSelected);
                    if (selected == null)
                    {
                        WpfMessageBoxHelper.Show("You must select a license from the list", 
                            "Input required", 
                            MessageBoxButtonEnum.OK, 
                            MessageBoxImageEnum.Information);
                        return;
                    }
                    // A false result, such as the caller rejecting the choice, keeps the dialog
                    // open with the list unchanged.
                    bool success = _okCallback(selected, _contextObject);
                    if (success)
                        MessengerInstance.Send(success, Constants.MessageToken.CloseModalWindow);
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ManagementStudio);
                    MessengerInstance.Send(new NotificationMessage<Exception>(ex, "Error saving changes"), Constants.MessageToken.Error);
                }
            }
        }


        /// <summary>
        /// Returns the same list instance passed to the constructor, so IsSelected changes made by
        /// the view are what CanSaveAndClose reads.
        /// </summary>
        public IList<LicenseWrapper> AvailableLicenses => _availableLicenses;

        public RelayCommand OkCommand { get; set; }
        public RelayCommand ItemDoubleClickCommand { get; private set; }

    }
}
