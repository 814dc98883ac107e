/*
 * Code-behind for the license activation view: a view model assigned from outside becomes the
 * DataContext, and the activate button gets a routed command built in code. The command is enabled
 * only while the activation details validate. Running it calls ActivateLicense on a
 * BackgroundWorker while the activation view model is disabled until the worker completes.
 * Generating an offline request writes a binary-serialized License to a user-chosen file, and
 * cancelling sets the client state to LoggedOut. Failures in those two handlers appear as error
 * notifications through the client view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using Microsoft.Win32;
using System.Management;

using CyriRen.Atlas40.AtlasClientServiceApp.ViewModel;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using License = CyriRen.Atlas40.AtlasCommon.LicensingUtilities.License;

namespace CyriRen.Atlas40.AtlasClientServiceApp.UserControls
{
    /// <summary>
    /// Interaction logic for ActivationControl.xaml
    /// </summary>
    public partial class ActivationControl : System.Windows.Controls.UserControl
    {
        public ActivationControl()
        {
            InitializeComponent();
            // A new RoutedCommand bound only on cmdActivate itself, so only that button's
            // CanExecute and Executed handlers below apply to it.
            RoutedCommand command = new RoutedCommand();
            CommandBinding commandBinding = new CommandBinding(command);
            commandBinding.CanExecute += new CanExecuteRoutedEventHandler((sender, e) =>
            {
                // Without a view model, CanExecute stays at its default of false and the event is
                // left unhandled, so the button stays disabled.
                if ((AtlasClientViewModel != null) && (AtlasClientViewModel.ActivationViewModel != null))
                {
                    e.CanExecute = AtlasClientViewModel.ActivationViewModel.ValidateActivationDetails();
                    e.Handled = true;
                }
            });

            commandBinding.Executed += new ExecutedRoutedEventHandler((sender, e) =>
            {
                // ActivateLicense runs off the UI thread. RunWorkerCompleted is raised back on the
                // starting thread's context and fires even when DoWork throws, so IsEnabled is
                // restored either way.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler((object doWorkSender, DoWorkEventArgs doWorkArgs) =>
                {
                    AtlasClientViewModel.ActivateLicense();
                });
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object workerSender, RunWorkerCompletedEventArgs workerArgs) =>
                {
                     AtlasClientViewModel.ActivationViewModel.IsEnabled = true;
                });
                // Disabled before starting so the view cannot be used while activation runs.
                AtlasClientViewModel.ActivationViewModel.IsEnabled = false;
                worker.RunWorkerAsync();
            });
            cmdActivate.CommandBindings.Add(commandBinding);
            cmdActivate.Command = command;
        }

        /// <summary>
        /// The setter also sets DataContext, so the XAML bindings follow whichever view model is
        /// assigned.
        /// </summary>
        public AtlasClientViewModel AtlasClientViewModel
        {
            get
            {
                return _atlasClientViewModel;
            }
            set
            {
                _atlasClientViewModel = value;
                DataContext = value;
            }
        }

        private void Event_GenerateOfflineRequest(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog sfd = new SaveFileDialog();
                bool? savedialogresult = sfd.ShowDialog();
                // A cancelled or closed dialog returns false or null, and then nothing is
                // generated or written.
                if ((savedialogresult == true) && (savedialogresult != null))
                {
                    string filepath = sfd.FileName;

                    using (FileStream fileStream = File.Open(filepath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();

                        License license = AtlasClientViewModel.GenerateLicense();
                        formatter.Serialize(fileStream, license);

                        fileStream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("Event_GenerateOfflineRequest", ex);
            }
        }

        private void Event_Cancel(object sender, RoutedEventArgs e)
        {
            try
            {
                AtlasClientViewModel.ClientState = AtlasClientState.LoggedOut;
            }
            catch (Exception ex)
            {
                LogException("Event_Cancel", ex);
            }
        }

        /// <summary>
        /// Notifies only when a client view exists; otherwise the exception is dropped. Example:
        /// "Event_Cancel" with message "x" yields "Exception in Event_Cancel: x".
        /// </summary>
        private void LogException(string function, Exception exception)
        {
            if (AtlasClientViewModel.AtlasClientView != null)
            {
                string message = string.Format(STR_EXCEPTION_MESSAGE, function, exception.Message);
                AtlasClientViewModel.AtlasClientView.NotifyMessage(message, NotificationType.Error, NotificationMessageType.ActivationProcess, exception);
            }
        }

        #region Variables
        private const string STR_EXCEPTION_MESSAGE = "Exception in {0}: {1}";

        private AtlasClientViewModel _atlasClientViewModel;
        #endregion
    }
}
