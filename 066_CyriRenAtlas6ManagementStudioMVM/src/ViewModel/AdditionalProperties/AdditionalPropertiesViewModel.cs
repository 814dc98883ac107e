/*
 * Hosts a properties pane that shows one page view model at a time. A
 * ChangeAdditionalPropertiesView message supplies the next page; it becomes CurrentViewModel and
 * is told it was activated. An F5Refresh message asks the current page to reload itself. Content
 * shows only while a connection is up, except that the connection details page stays visible when
 * disconnected.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class AdditionalPropertiesViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts on the shared blank page rather than on null.
        /// </summary>
        private PropertiesPageViewModelBase _currentPage = ViewModelLocator.BlankViewModelStatic;
        public PropertiesPageViewModelBase CurrentViewModel
        {
            get
            {
                return _currentPage;
            }

            set
            {
                if (_currentPage != value)
                {
                    _currentPage = value;
                    // PageActivated runs before the change notification is raised. A null page,
                    // which comes from a message whose content is not a properties page, skips
                    // activation.
                    if (_currentPage != null)
                        _currentPage.PageActivated();
                    RaisePropertyChanged(() => CurrentViewModel);
                }
            }
        }

        private bool _isContentVisible = false;
        public bool IsContentVisible
        {
            get
            {
                return _isContentVisible;
            }
            set
            {
                if (_isContentVisible != value)
                {
                    _isContentVisible = value;
                    RaisePropertyChanged(() => IsContentVisible);
                }
            }
        }

        public AdditionalPropertiesViewModel()
        {
            MessengerInstance.Register<NotificationMessage<ViewModelBase>>(this, Constants.MessageToken.ChangeAdditionalPropertiesView, msg =>
            {
                var viewModel = msg.Content as PropertiesPageViewModelBase;
                // Visibility is set before the page changes. Example: while disconnected, a
                // ConnectionDetailsViewModel gives true and any other page gives false.
                IsContentVisible = ViewModelLocator.ConnectionDetailsViewModelStatic.IsConnected || viewModel is ConnectionDetailsViewModel ;
                CurrentViewModel = viewModel;
            });

            // Registered on Messenger.Default rather than MessengerInstance; the string payload is
            // ignored.
            Messenger.Default.Register<String>(this, Constants.MessageToken.F5Refresh, OnF5Refresh);

        }

        private void OnF5Refresh(String empty)
        {
            // With no current page there is nothing to refresh.
            if (CurrentViewModel == null)
                return;

            var propertiesPage = CurrentViewModel as PropertiesPageViewModelBase;
            if (propertiesPage != null)
                propertiesPage.RefreshPage();
        }
    }
}
