/*
 * Shared licensing logic for the licence pages: it refreshes licences through the management
 * service, activates one licence for a user and adds any failure to a shared error buffer, and
 * makes sure users have email addresses before activation. Missing emails are asked for through
 * dialogs, and Active Directory users are fetched with messenger requests whose callbacks fill in
 * local results. Callers check emails first, so ActivateLicense normally gets users with an
 * address, then call ActivateLicense once per user with the same StringBuilder.
 */
using LicensingUtilities = CyriRen.Atlas6.Common.LicensingUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement
{
    public class LicensesViewModelBase : PropertiesPageViewModelBase
    {
        #region Methods

        internal void RetrieveLicenses(IManagementService proxy)
        {
            // The refresh goes ahead only on OK. Cancel, or closing the box, returns without
            // calling the service.
            if (WpfMessageBoxHelper.ShowResult("This will cause all licenses to be refreshed, including on other pages",
                "Info", MessageBoxButtonEnum.OKCancel, MessageBoxImageEnum.Information) != MessageBoxResultEnum.OK)
            {
                return;
            }

            // The wait cursor is disposed when the using block ends, even if the service call
            // throws.
            using (new OverrideWaitCursor())
            {
                try
                {
                    proxy.GetRelatedLicenses(ViewModelLocator.ConnectionDetailsViewModelStatic.Domain,
                        ViewModelLocator.ConnectionDetailsViewModelStatic.UserName, ViewModelLocator.ConnectionDetailsViewModelStatic.Password);
                }
                catch (Exception e)
                {
                    // Failures are logged and sent to the error message channel instead of being
                    // thrown, so the caller never sees an exception from this method.
                    AtlasEventLog.Write(e);
                    MessengerInstance.Send(
                        new NotificationMessage<Exception>(e, "Failed to retrieve licenses."),
                        Constants.MessageToken.Error);
                }
            }
        }

        protected Boolean ActivateLicense(UserViewModel userVm, String licenseKey, IManagementService proxy, StringBuilder sbErrs)
        {
            // This guard appends a message and returns false, so a batch caller can keep going
            // with the other users.
            if (String.IsNullOrWhiteSpace(userVm.EmailAddress))
            {
                // A blank line goes between entries, but only after the first one, so the buffer
                // never starts with separators.
                if (sbErrs.Length > 0)
                {
                    sbErrs.Append(Environment.NewLine + Environment.NewLine);    
                }

                sbErrs.Append(string.Format("Username '{0}' has no email address which is required for license activation", userVm.UserNameWithDomain));
                return false;
            }

            // Blank first or last names are sent as null instead of empty or whitespace strings.
            var licenseToActivate = new LicensingUtilities.License()
            {
                LicenseKey = licenseKey,
                FirstName = String.IsNullOrWhiteSpace(userVm.FirstName) ? null : userVm.FirstName,
                LastName = String.IsNullOrWhiteSpace(userVm.LastName) ? null : userVm.LastName,
                Email = userVm.EmailAddress
            };

            Model.LicenseManagement.ConnectionDetails connectionDetails = ViewModelLocator.ConnectionDetailsViewModelStatic.ConnectionDetails;
            // Empty connection credentials stay null, so the service gets null rather than "" for
            // any value that was not entered.
            string userName = null, password = null, domain = null;

            if (!string.IsNullOrEmpty(connectionDetails.UserName))
            {
                userName = connectionDetails.UserName;
            }

            if (!string.IsNullOrEmpty(connectionDetails.Password))
            {
                password = connectionDetails.Password;
            }

            if (!string.IsNullOrEmpty(connectionDetails.Domain))
            {
                domain = connectionDetails.Domain;
            }

            Boolean success = false;
            // The service returns the licence object. A non-empty ErrorMsg on it is the only
            // failure signal checked here.
            licenseToActivate =  proxy.ActivateLicense(licenseToActivate, userVm.UserName, userVm.DomainName, userName, domain, password, Guid.NewGuid());

            if (!String.IsNullOrEmpty(licenseToActivate.ErrorMsg))
            {
                if (sbErrs.Length > 0)
                {
                    sbErrs.Append(Environment.NewLine + Environment.NewLine);
                }

                sbErrs.Append(licenseToActivate.ErrorMsg);
            }
            else
            {
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Returns true when no email is missing, or when the edit dialog ends with any result
        /// other than Cancel. The emails are not checked again here.
        /// </summary>
        protected Boolean ValidateUserEmails(IList<UserViewModel> userVmList)
        {
            List<UserViewModel> usersMissingEmails =
                userVmList.Where(u => String.IsNullOrWhiteSpace(u.EmailAddress)).ToList();

            if (usersMissingEmails.Count == 0)
            {
                return true;
            }

            var ownerShipViewModel = new EditUsersEmailViewModel(usersMissingEmails);
            var ownershipMessage = new ShowDialogWindowMsg<EditUsersEmailViewModel>(ownerShipViewModel);
            MessengerInstance.Send(ownershipMessage, Constants.MessageToken.ShowEditUsersEmailWindow);
            // DialogResult is read right after Send returns, so the dialog handler must set it
            // during the Send call.
            if (ownershipMessage.DialogResult == MessageBoxResultEnum.Cancel)
            {
                return false;
            }
            return true;
        }

        protected Boolean ValidateUserEmail(UserViewModel userVm)
        {
            if (String.IsNullOrWhiteSpace(userVm.EmailAddress))
            {
                var emailEditVm = new EnterEmailViewModel($"{userVm.FirstName} {userVm.LastName}");
                var editWin = new ShowDialogWindowMsg<EnterEmailViewModel>(emailEditVm);
                MessengerInstance.Send(editWin, Constants.MessageToken.ShowEnterEmailWindow);
                // Cancelling or leaving the address blank both count as failure, and the user is
                // not changed.
                if (editWin.DialogResult == MessageBoxResultEnum.Cancel || String.IsNullOrWhiteSpace(emailEditVm.Eddress))
                {
                    return false;
                }

                // The entered address is written to the user view model itself, so later calls see
                // it.
                userVm.EmailAddress = emailEditVm.Eddress;
            }

            return true;
        }

        /// <summary>
        /// Use this overload when the caller does not need to know about errors.
        /// </summary>
        protected IDictionary<string, UserViewModel> GetAdUserMap()
        {
            Boolean hadError;
            return GetAdUserMap(out hadError);
        }

        protected IDictionary<string, UserViewModel> GetAdUserMap(out Boolean hadError)
        {
            IDictionary<string, UserViewModel> adUserList = null;
            Boolean tempHadError = false;
            // The callback writes to these locals. If no receiver calls it during Send, the method
            // returns null and hadError stays false.
            var msgTask = new AtlasNotificationMessageWithCallback<IDictionary<string, UserViewModel>>(null, null,
                new Action<IDictionary<string, UserViewModel>, Boolean>((pUserMap, pHadError) =>
                {
                    adUserList = pUserMap;
                    tempHadError = pHadError;
                }));
            MessengerInstance.Send(msgTask, Constants.MessageToken.GetActiveDirectoryUsers);
            hadError = tempHadError;

            return adUserList;
        }

        #endregion
    }
}
