/*
 * Wizard page that publishes a project's generated assembly to database services. On activation it
 * lists the DB-platform services, narrowed to the wizard's current service if one is set, and
 * preselects a lone entry. The selection is then replaced by list-box selection events or by an
 * UpdateServiceList message. The publish command does not publish itself: it sends its callback as
 * an Action on the PublishProject token, so whoever receives it decides where the callback runs.
 * The callback copies the selection and, on a background task, stops, clears, updates and restarts
 * each service. It reports progress to the event log and the Output token and finally sets
 * EventCompleted. The remaining properties turn the service count into prompt text, prompt colour
 * and publish-button visibility.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Interfaces;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using CyriRen.Atlas6.ServerServiceLibrary.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DbConstants = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Constants;
using Install = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Install;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard
{
    public class PublishAssemblyPageViewModel : WizardPageViewModelBase, IWindowSupport
    {
        /// <summary>
        /// The current selection. It is replaced by the message handler and cleared and refilled by
        /// activation and selection changes, and it is what CanPublish checks.
        /// </summary>
        private List<IServiceConfig> _selectedDbServices;

        public PublishAssemblyPageViewModel(WizardViewModelBase wizardVm) : base(wizardVm)
        {
            DbServicesList = new ObservableCollection<IServiceConfig>();
            _selectedDbServices = new List<IServiceConfig>();

            // The list of service configs (as the command line sends it) is received on this token. The
            // list is copied, so later changes by the sender do not reach the selection.
            Messenger.Default.Register<List<IServiceConfig>>(this, DbConstants.MessageToken.UpdateServiceList,
                servicesList => _selectedDbServices = new List<IServiceConfig>(servicesList));

            // The command is enabled only while CanPublish holds; selection changes call
            // RaiseCanExecuteChanged so bound buttons re-evaluate.
            PublishAssemblyCommand = new RelayCommand(PublishAssembly, CanPublish);
        }

        /// <summary>
        /// Exposes the live list itself, so callers see later changes.
        /// </summary>
        public IList<IServiceConfig> SelectedDbServices { get { return _selectedDbServices; } }

        /// <summary>
        /// Without a recipient registered for PublishProject the action is never invoked and
        /// nothing is published.
        /// </summary>
        private void PublishAssembly()
        {
            Messenger.Default.Send(new Action(PublishAssemblyCallback), DbConstants.MessageToken.PublishProject);
        }

        /// <summary>
        /// The handle is reset before the task starts, so a waiter that begins after this call sees
        /// only this run's completion.
        /// </summary>
        private void PublishAssemblyCallback()
        {
            // Wait handle to be set on closing this tab
            EventCompleted.Reset();
            
            // The copy is taken on the calling thread before the task starts.
            var servicesToPublish = new List<IServiceConfig>(SelectedDbServices);

            // Run on a different thread or UI will block
            Task.Factory.StartNew(() =>
            {
                // One failure, including a service config that is not a ServiceConfigDB, stops the
                // loop. Services already processed stay updated, and the result list is not sent.
                try
                {
                    var serviceResults = new List<string>();

                    PublishMessage(string.Format("CyriRen.Atlas6.Designer.DB.MVM.PublishProject: updating {0} service(s)",
                        servicesToPublish.Count));

                    // A copy of the list is read from the worker thread, so selection changes on
                    // the UI thread do not reach it.
                    foreach (var dbService in servicesToPublish)
                    {
                        ((ServiceConfigDB)dbService).AtlasProjectName = ProjectProperties.AtlasProjectFileName;

                        PublishMessage(string.Format("CyriRen.Atlas6.Designer.DB.MVM.PublishProject: updating service '{0}'", 
                            dbService.InstanceName));

                        // Stop service
                        PublishMessage("Stopping service...");
                        // The service is stopped and its cache deleted before the update, so the
                        // restarted service loads the new project fresh.
                        ServiceUtils.ServiceStop(dbService);
                        ServiceUtils.CacheDelete(dbService);

                        // Update services with new Atlas Project and Load the assembly
                        Message.PublishMessage += PublishMessage;
                        // The static PublishMessage event is hooked only around update and start,
                        // so messages from the install code are routed to this page's output
                        // during that window.
                        Install.ServiceUpdate(dbService);

                        // Start service with new Atlas Project and Load the assembly
                        PublishMessage("Starting service...");
                        Install.ServiceStart(dbService);
                        Message.PublishMessage -= PublishMessage;

                        // Update service status with the result
                        serviceResults.Add(string.Format("Service '{0}' has been updated", dbService.InstanceName));
                        // Echoes the entry just added, which is always the last one.
                        PublishMessage(serviceResults[serviceResults.Count - 1]);
                    }

                    // Receivers of ServiceStateUpdate get one "has been updated" line per service,
                    // in publish order.
                    Messenger.Default.Send(serviceResults, DbConstants.MessageToken.ServiceStateUpdate);

                    Messenger.Default.Send(System.Environment.NewLine + "Publish complete", DbConstants.MessageToken.Output);
                }
                catch (Exception ex)
                {
                    var message = "Error publishing assembly(s)";
                    Messenger.Default.Send(System.Environment.NewLine + message, DbConstants.MessageToken.Output);
                    Messenger.Default.Send(new NotificationMessage<Exception>(ex, message),
                        DbConstants.MessageToken.Exception);
                }

                // Runs after both success and failure. The null string marks the end of output,
                // and setting the handle then releases any waiter.
                Messenger.Default.Send<string>(null, DbConstants.MessageToken.Output);
                EventCompleted.Set();
            });
        }

        /// <summary>
        /// Each message goes to the event log as Information and to the Output token prefixed with
        /// DateTime.Now in the current culture's default format.
        /// </summary>
        private void PublishMessage(string message)
        {
            AtlasEventLog.Write(message, EventLogEntryType.Information);
            Messenger.Default.Send(string.Format("{0} {1}",DateTime.Now, message), DbConstants.MessageToken.Output);
        }

        /// <summary>
        /// Keeps configs whose DataPlatform string parses, case-sensitively, to a DataPlatform
        /// value that counts as a DB platform; unparsable names are dropped. The query is lazy and
        /// re-reads ServiceConfigs each time it is enumerated.
        /// </summary>
        private static IEnumerable<IServiceConfig> GetDBServicesList()
        {
            return ServiceUtils.ServiceConfigs
                .Where(serviceConfig =>
                {
                    DataPlatform dplatform;
                    return Enum.TryParse(serviceConfig.DataPlatform, out dplatform) && DataPlatforms.IsDataPlatformDB(dplatform);
                });
        }

        #region Properties

        public override string DisplayName
        {
            get { return "Publish Assembly"; }
        }

        /// <summary>
        /// Returns the page itself for binding; the setter ignores its value and only raises a
        /// change.
        /// </summary>
        public PublishAssemblyPageViewModel ViewModel { get { return this; } set { RaisePropertyChanged(() => ViewModel); } }

        /// <summary>
        /// Always false.
        /// </summary>
        internal override bool IsValid()
        {
            return false;
        }

        /// <summary>
        /// Rebuilds the list and selection from scratch on every activation, so the selection from
        /// an earlier visit is discarded.
        /// </summary>
        internal override void PageActivated()
        {
            DbServicesList.Clear();
            _selectedDbServices.Clear();

            var list = GetDBServicesList();

            // A null service name lists every DB service. Otherwise only services whose display
            // name equals it, ignoring case, are kept; for example "Sales" would match a display
            // name of "SALES".
            var currentDBService = ((DbConfigWizardViewModel)WizardVm).ServiceName;

            // Populate only the DB services of interest
            foreach (var service in list)
            {
                var serviceDisplayName = ServiceUtils.DataServiceDisplayName(service.InstanceName, service.DataPlatform);

                if (currentDBService == null || string.Compare(currentDBService, serviceDisplayName, true) == 0)
                {
                    DbServicesList.Add(service);
                }
            }

            // Default to the current service if it is the only one
            if(DbServicesList.Count == 1)
            {
                // A single listed service is selected automatically, so CanPublish can pass
                // without any user selection.
                _selectedDbServices.Add(DbServicesList[0]);
            }

            // Force not to default to any service instance
            DbServiceName = null;

            // These properties are computed from DbServicesList, so they are refreshed by hand
            // after the list changes.
            RaisePropertyChanged(() => SelectServicesMsg);
            RaisePropertyChanged(() => SelectServicesMsgClr);
            RaisePropertyChanged(()=> PublishBtnVisibility);
        }

        public ObservableCollection<IServiceConfig> DbServicesList { get; private set; }

        /// <summary>
        /// The getter always reports the first listed service's name, or null for an empty list.
        /// The setter discards its value and only raises a change notification, so assigning null
        /// just refreshes bindings.
        /// </summary>
        public string DbServiceName
        {
            get
            {
                if (DbServicesList.Count > 0)
                {
                    return DbServicesList[0].InstanceName;
                }

                return null;
            }

            set
            {
                RaisePropertyChanged(() => DbServiceName);
            }
        }

        /// <summary>
        /// True for zero as well as one listed service.
        /// </summary>
        public bool IsSingleService
        {
            get
            {
                return DbServicesList.Count <= 1;
            }
        }

        /// <summary>
        /// Assumes the owning wizard is a DbConfigWizardViewModel; any other wizard type makes the
        /// cast throw.
        /// </summary>
        private ProjectProperties ProjectProperties
        {
            get { return ((DbConfigWizardViewModel) WizardVm).ProjectProperties; }
        }

        /// <summary>
        /// Only the file-name part of the project path, for example "Sales.atlasproj" from a full
        /// path.
        /// </summary>
        public string ProjectName
        {
            get { return Path.GetFileName(ProjectProperties.AtlasProjectFileName); }
            set
            {
                RaisePropertyChanged(() => ProjectName);
            }
        }

        /// <summary>
        /// Text chosen from the listed count: zero, exactly one, or several. The setter ignores its
        /// value and only raises a change.
        /// </summary>
        public string SelectServicesMsg
        {
            get
            {
                string message = null;

                if(DbServicesList.Count == 0)
                {
                    message = "There are no available services to publish to";
                }
                else if(DbServicesList.Count == 1)
                {
                    message = "Click the 'publish' button below to publish to the following service when ready";
                }
                else
                {
                    message = "Select the Service(s) to publish to and click the 'publish' button when ready";
                }

                return message;
            }

            set
            {
                RaisePropertyChanged(() => SelectServicesMsg);
            }
        }

        /// <summary>
        /// Red when no service is listed, otherwise the colour "#303030".
        /// </summary>
        public string SelectServicesMsgClr
        {
            get
            {
                var dark_gray = "DimGray";
                
                var red = "Red";
                var grayish = "#303030";
                var message = dark_gray;

                if (DbServicesList.Count == 0)
                {
                    message = red;
                }
                else
                {
                    message = grayish;
                }

                return message;
            }

            set
            {
                RaisePropertyChanged(() => SelectServicesMsgClr);
            }
        }

        /// <summary>
        /// The publish button is shown whenever at least one service is listed, even if none is
        /// selected yet.
        /// </summary>
        public bool PublishBtnVisibility
        {
            get
            {
                return DbServicesList.Count != 0;
            }
            set
            {
                RaisePropertyChanged(() => PublishBtnVisibility);
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Gets a command that publishes the project to the selected services.
        /// </summary>
        public RelayCommand PublishAssemblyCommand { get; private set; }

        /// <summary>
        /// Needs a non-blank generated code location and at least one selected service.
        /// </summary>
        private bool CanPublish()
        {
            return !String.IsNullOrWhiteSpace(ProjectProperties.GeneratedCodeLocation) && IsServicesSelected();
        }

        #endregion

        #region Methods

        private bool IsServicesSelected()
        {
            return _selectedDbServices != null && !_selectedDbServices.Count.Equals(0);
        }

        /// <summary>
        /// Gets the next button's text.
        /// </summary>
        /// <param name="isOnLastPage"></param>
        /// <returns></returns>
        internal override string GetNextBtnText(bool isOnLastPage)
        {
            // Returns "Last" whatever the argument is.
            return "Last";
        }

        #endregion Methods

        #region IWindowSupport

        /// <summary>
        /// Request close of window
        /// </summary>
        /// <remarks>This could be used to prompt the user for confirmation when closing the window</remarks>
        /// <returns>True to proceed with close, otherwise false</returns>
        public bool RequestClose()
        {
            return true;
        }

        /// <summary>
        /// Handle token event
        /// </summary>
        /// <param name="e">The event details</param>
        /// <param name="sender">The object raising the event</param>
        /// <param name="paramList">An object array of parameters - use as necessary</param>
        public void OnEvent(WindowEventsEnum e, object sender, params object[] paramList)
        {
            // Only SelectionChanged is handled, and its first parameter must be an IList of
            // selected items; other events are ignored.
            if(e == WindowEventsEnum.SelectionChanged)
                HandleSelectionChanged((IList)paramList[0]); // Expecting a list box
        }

        private void HandleSelectionChanged(IList selectedItems)
        {
            _selectedDbServices.Clear();

            // Each selected item is cast to ServiceConfigBase, so an item of any other type throws
            // and leaves the selection partly filled.
            foreach (ServiceConfigBase item in selectedItems)
            {
                 _selectedDbServices.Add(item);
            }

            PublishAssemblyCommand.RaiseCanExecuteChanged();
        }

        #endregion
    }
}
