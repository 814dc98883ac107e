/*
 * Hosts the server manager tree and is where view models, which talk only through the MVVM Light
 * messenger, get their dialogs shown. The constructor registers one handler per message token and
 * payload type. Most handlers build a window, bind a view model, show it modally and then write
 * the outcome back into the message or run its callback. Senders can read DialogResult, Retval or
 * DefaultResult once their send returns, because the handlers run synchronously or block through a
 * dispatcher Send. Several handlers check Dispatcher.CheckAccess and re-enter themselves on the UI
 * thread. Two flags stop the connection settings window and the configuration wizard from opening
 * twice or together, and one field holds the current progress dialog between its show and close
 * messages.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.ServiceConfig;
using CyriRen.Atlas6.Common.UserInterface;
using CyriRen.Atlas6.Designer.DB.Views;
using CyriRen.Atlas6.ManagementStudio.Classes;
using CyriRen.Atlas6.ManagementStudio.MVM;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.LicensingManagement;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.ServiceInstallWizard;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager.SvcMgrConfigWizard;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ManagementStudio.Views.AdditionalProperties;
using CyriRen.Atlas6.ManagementStudio.Views.LicenseManagement;
using CyriRen.Atlas6.ManagementStudio.Views.ServiceInstallWizard;
using CyriRen.Atlas6.ManagementStudio.Views.SvcMgrConfigWizard;
using CyriRen.Atlas6.ManagementStudio.Windows;
using Microsoft.Win32;

#endregion

namespace CyriRen.Atlas6.ManagementStudio.Views
{
    /// <summary>
    /// Interaction logic for ServerManagerTreeView.xaml
    /// </summary>
    public partial class ServerManagerTreeView : UserControl
    {
        /// <summary>
        /// Win32 MessageBox style values, passed to MessageBeep as the sound type. Members with the
        /// same value, such as MB_ICONHAND and MB_ICONERROR or MB_ICONASTERISK and MB_ICONINFO, are
        /// aliases. ShowMessageBox and DisplayErrorMessage use MB_OK, MB_ICONHAND,
        /// MB_ICONEXCLAMATION, MB_ICONASTERISK and MB_YESNOCANCEL.
        /// </summary>
        internal enum MessageBeepFlags
        {
            MB_OK = 0x00000000,
            MB_OKCANCEL = 0x00000001,
            MB_ABORTRETRYIGNORE = 0x00000002,
            MB_YESNOCANCEL = 0x00000003,
            MB_YESNO = 0x00000004,
            MB_RETRYCANCEL = 0x00000005,
            MB_CANCELTRYCONTINUE = 0x00000006,
            MB_ICONHAND = 0x00000010,
            MB_ICONERROR = 0x00000010,
            MB_ICONQUESTION = 0x00000020,
            MB_ICONEXCLAMATION = 0x00000030,
            MB_ICONWARNING = 0x00000030,
            MB_ICONASTERISK = 0x00000040,
            MB_ICONINFO = 0x00000040,
            MB_USERICON = 0x00000080
        }

        /// <summary>
        /// P/Invoke to the Win32 MessageBeep function, which queues a system sound and returns at
        /// once. The nonzero-on-success return value is ignored by every caller here, so a failed
        /// beep never stops a dialog from opening.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "MessageBeep")]
        internal static extern int MessageBeep(MessageBeepFlags eType);

        /// <summary>
        /// Caption put on the OK button of the edit windows that save their view model when
        /// confirmed.
        /// </summary>
        private const string StrSaveAndClose = "Save & Close";
        /// <summary>
        /// The progress dialog that is open now, or null. OnShowProgressDialog sets it and
        /// OnCloseProgressDialog closes and clears it. Only one reference is kept, so a second show
        /// message replaces the first dialog's reference before that dialog has been closed.
        /// </summary>
        private ProgressDialog _progressDialog;
        /// <summary>
        /// True while ShowServerConnectionSettingsWindow is inside ShowDialog. It makes repeated
        /// requests return early, and ShowSvcMgrConfigWizard reads it to close that window first.
        /// </summary>
        private bool _showingServerConnectionSettingsForm;
        /// <summary>
        /// True while the configuration wizard is modal. It blocks a second wizard and also blocks
        /// the connection settings window for as long as the wizard is open.
        /// </summary>
        private bool _showingSvcMgrConfigWizard;

        /// <summary>
        /// These pack URIs resolve against the assembly named CyriRen.Atlas6.ManagementStudio. The
        /// images must be resources there, and renaming the assembly or the files breaks the icons.
        /// </summary>
        public const string ALERT_IMAGE_SOURCE =
            @"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Alert_32.png";

        /// <summary>
        /// Used both as the image inside error dialogs and, in DisplayErrorMessage, as the error
        /// window's icon.
        /// </summary>
        public const string ERROR_IMAGE_SOURCE =
            @"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Error_32.png";

        /// <summary>
        /// Image for dialogs whose icon is MessageBoxImageEnum.Information.
        /// </summary>
        public const string INFO_IMAGE_SOURCE =
            @"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Info_32.png";

        /// <summary>
        /// Image for dialogs whose icon is MessageBoxImageEnum.Question.
        /// </summary>
        public const string QUESTION_IMAGE_SOURCE =
            @"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/images/Question_32.png";

        /// <summary>
        /// Initializes a new instance of the ServerManagerTreeView class.
        /// </summary>
        public ServerManagerTreeView()
        {
            InitializeComponent();
            ViewModelLocator.CreateMain();

            // this message is sent from the different manager user controls...
            Messenger.Default.Register<int>(this, Constants.MessageToken.ShowServerConnectionSettingsWindow,
                ShowServerConnectionSettingsWindow);

            // Every registration takes this control as the recipient and a token. The messenger
            // delivers a message only when the sender's token and payload type both match, so the
            // same token can be used with different payload types without conflict.
            Messenger.Default.Register<string>(this, Constants.MessageToken.ShowServerLicenseActivationSettingsWindow,
                ShowServerLicenseActivationSettingsWindow);

            // The ShowDialogWindowMsg handlers write DialogResult back into the message object.
            // Messenger sends are synchronous, so the sender can read the result on the next line
            // after its Send call.
            Messenger.Default.Register<ShowDialogWindowMsg<ServiceViewModel>>(this,
                Constants.MessageToken.ShowEditServiceSettingsWindow, ShowEditServiceSettingsWindow);

            Messenger.Default.Register<ShowDialogWindowMsg<ServiceUserGroupsViewModel>>(this,
                Constants.MessageToken.ShowSelectUserGroupsWindow, ShowSelectUserGroupsWindow);

            Messenger.Default.Register<ShowDialogWindowMsg<UserGroupViewModel>>(this,
                Constants.MessageToken.ShowEditUserGroupSettingsWindow, ShowEditUserGroupSettingsWindow);

            Messenger.Default.Register<ShowDialogWindowMsg<SelectUsersViewModel>>(this, Constants.MessageToken.ShowSelectUsersWindow,
                ShowSelectUsersWindow);

            Messenger.Default.Register<ShowDialogWindowMsg<SelectLicensedUsersViewModel>>(this,
                Constants.MessageToken.ShowSelectLicensedUsersWindow, ShowSelectLicensedUsersWindow);

            Messenger.Default.Register<ShowDialogWindowMsg<UnassignedServicesViewModel>>(this,
                Constants.MessageToken.ShowSelectServiceLicenseKeyWindow, ShowSelectServiceLicenseKeyWindow);

            Messenger.Default.Register<AtlasNotificationMessage<ServerConfigArchiverViewModel>>(this,
                Constants.MessageToken.ShowServerConfigArchiverWindow, ShowServerConfigArchiverWindow);

            Messenger.Default.Register<AtlasNotificationMessage<SelectBackupFileViewModel>>(this,
                Constants.MessageToken.ShowSelectBackupFileWindow, ShowSelectBackupFileWindow);

            Messenger.Default.Register<ShowDialogWindowMsg<EnterEmailViewModel>>(this,
                Constants.MessageToken.ShowEnterEmailWindow, ShowEnterEmailWindow);

            Messenger.Default.Register<ShowDialogWindowMsg<EditUsersEmailViewModel>>(this,
                Constants.MessageToken.ShowEditUsersEmailWindow, ShowEditUsersEmailWindow);

            // Callback when the user clicks the "finish" button in the service wizard...
            Messenger.Default.Register<bool>(this, Constants.MessageToken.CloseModalWindow, WindowsManager.CloseWindow);
            // ShowAddServicesWindow is registered twice under one token. A string payload opens an
            // empty form, and an IServiceConfig payload pre-fills the server name and port. Which
            // handler runs depends on the payload type the sender uses.
            Messenger.Default.Register<string>(this, Constants.MessageToken.ShowAddServicesWindow, ShowAddServicesWindow);
            Messenger.Default.Register<IServiceConfig>(this, Constants.MessageToken.ShowAddServicesWindow, ShowAddServicesWindow);

            // These two registrations have no token, so they only receive messages sent without
            // one. The plain form throws away the result. The ShowDialogWindowMsg form copies the
            // button the user pressed into DialogResult for the sender.
            Messenger.Default.Register<AtlasDialogMessage>(this, msg => ShowMessageBox(msg));
            Messenger.Default.Register<ShowDialogWindowMsg<AtlasDialogMessage>>(this, msg =>
            {
                msg.DialogResult = ShowMessageBox(msg.ParamObject);
            });

            // Turns a plain string into an OK-only AtlasDialogMessage and sends it through
            // ShowMessageBox, which takes care of moving to the UI thread. The Alert handler below
            // does the same.
            Messenger.Default.Register<string>(this, Constants.MessageToken.Info,
                message =>
                {
                    var msg = new AtlasDialogMessage(this, message, null)
                    {
                        Caption = "Alert",
                        Button = MessageBoxButtonEnum.OK,
                        Icon = MessageBoxImageEnum.Warning
                    };

                    ShowMessageBox(msg);
                });

            Messenger.Default.Register<string>(this, Constants.MessageToken.Alert,
                message =>
                {
                    var msg = new AtlasDialogMessage(this, message, null)
                    {
                        Caption = "Info",
                        Button = MessageBoxButtonEnum.OK,
                        Icon = MessageBoxImageEnum.Information
                    };

                    ShowMessageBox(msg);
                });

            // Two Error handlers, told apart by payload type. For an Exception, Content.ToString()
            // becomes the details text, including the exception type and its stack trace. For a
            // string, the text is used as the details unchanged.
            Messenger.Default.Register<NotificationMessage<Exception>>(this, Constants.MessageToken.Error,
                msg => DisplayErrorMessage(msg.Notification, msg.Content.ToString()));

            Messenger.Default.Register<NotificationMessage<string>>(this, Constants.MessageToken.Error,
                msg => DisplayErrorMessage(msg.Notification, msg.Content));

            // Opens a WPF OpenFileDialog for the sender. Settings may be null, in which case the
            // dialog uses its defaults. The callback runs only when the user confirms, and it
            // receives the same settings object with FileName, FileNames and FilterIndex
            // overwritten, or null. Cancelling runs no callback at all, so senders must not wait
            // for one.
            Messenger.Default.Register<AtlasNotificationMessageAction<FileDialogSettings, FileDialogSettings>>(this, Constants.MessageToken.ShowOpenFileDialog,
                                                                                                               callback =>
                                                                                                               {
                                                                                                                   var settings = callback.Content;

                                                                                                                   var dlg = new OpenFileDialog();

                                                                                                                   if (settings != null)
                                                                                                                   {
                                                                                                                       dlg.Title = settings.Title;
                                                                                                                       dlg.DefaultExt = settings.DefaultExt;
                                                                                                                       dlg.FileName = settings.FileName;
                                                                                                                       dlg.Filter = settings.Filter;
                                                                                                                       dlg.FilterIndex = settings.FilterIndex;
                                                                                                                       dlg.InitialDirectory = settings.InitialDirectory;
                                                                                                                       dlg.CheckFileExists = settings.CheckFileExists;
                                                                                                                       dlg.CheckPathExists = settings.CheckPathExists;
                                                                                                                   }

                                                                                                                   if (dlg.ShowDialog() == true)
                                                                                                                   {
                                                                                                                       // set return values...
                                                                                                                       if (settings != null)
                                                                                                                       {
                                                                                                                           settings.FileName = dlg.FileName;
                                                                                                                           settings.FileNames = dlg.FileNames;
                                                                                                                           settings.FilterIndex = dlg.FilterIndex;
                                                                                                                       }

                                                                                                                       // .. and execute callback...
                                                                                                                       callback.Execute(settings);
                                                                                                                   }
                                                                                                               });

            // Same flow as the open dialog above, but with SaveFileDialog. The callback runs only
            // on confirmation and receives the updated settings object or null.
            Messenger.Default.Register<AtlasNotificationMessageAction<FileDialogSettings, FileDialogSettings>>(this, Constants.MessageToken.ShowSaveFileDialog,
                                                           callback =>
                                                           {
                                                               var settings = callback.Content;

                                                               var dlg = new SaveFileDialog();

                                                               if (settings != null)
                                                               {
                                                                   dlg.Title = settings.Title;
                                                                   dlg.DefaultExt = settings.DefaultExt;
                                                                   dlg.FileName = settings.FileName;
                                                                   dlg.Filter = settings.Filter;
                                                                   dlg.FilterIndex = settings.FilterIndex;
                                                                   dlg.InitialDirectory = settings.InitialDirectory;
                                                                   dlg.CheckFileExists = settings.CheckFileExists;
                                                                   dlg.CheckPathExists = settings.CheckPathExists;
                                                               }

                                                               if (dlg.ShowDialog() == true)
                                                               {
                                                                   // set return values...
                                                                   if (settings != null)
                                                                   {
                                                                       settings.FileName = dlg.FileName;
                                                                       settings.FileNames = dlg.FileNames;
                                                                       settings.FilterIndex = dlg.FilterIndex;
                                                                   }

                                                                   // .. and execute callback...
                                                                   callback.Execute(settings);
                                                               }
                                                           });


            // Uses the Windows Forms FolderBrowserDialog. It reports DialogResult.OK instead of
            // true, which is why this comparison differs from the file dialogs. On OK, the
            // selected path and the two display options are copied back into the settings before
            // the callback runs.
            Messenger.Default.Register<AtlasNotificationMessageAction<FolderBrowserDialogSettings, FolderBrowserDialogSettings>>(this, Constants.MessageToken.ShowFolderBrowserDialog,
                                                                                                               callback =>
                                                                                                               {
                                                                                                                   var settings = callback.Content;

                                                                                                                   var dlg = new System.Windows.Forms.FolderBrowserDialog();

                                                                                                                   if (settings != null)
                                                                                                                   {
                                                                                                                       dlg.SelectedPath = settings.SelectedPath;
                                                                                                                       dlg.Description = settings.Description;
                                                                                                                       dlg.ShowNewFolderButton = settings.ShowNewFolderButton;
                                                                                                                   }

                                                                                                                   if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                                                                                                   {
                                                                                                                        // set return values...
                                                                                                                       if (settings != null)
                                                                                                                       {
                                                                                                                           settings.SelectedPath = dlg.SelectedPath;
                                                                                                                           settings.Description = dlg.Description;
                                                                                                                           settings.ShowNewFolderButton = dlg.ShowNewFolderButton;
                                                                                                                       }

                                                                                                                        // .. and execute callback...
                                                                                                                       callback.Execute(settings);
                                                                                                                   }
                                                                                                               });

            // The bool payload chooses between a modal and a modeless progress dialog. The close
            // message carries a string that is ignored.
            Messenger.Default.Register<bool>(this, Constants.MessageToken.ShowProgressDialog, OnShowProgressDialog);

            Messenger.Default.Register<string>(this, Constants.MessageToken.CloseProgressDialog, OnCloseProgressDialog);

            Messenger.Default.Register<string>(this, Constants.MessageToken.ShowSvcMgrConfigWizard, ShowSvcMgrConfigWizard);
            Messenger.Default.Register<ServerTreeNodeViewModel>(this, Constants.MessageToken.ShowInstallServiceWizard, ShowInstallServiceWizard);

            Messenger.Default.Register<string>(this, Constants.MessageToken.ShowDbConfigWizard,
                                               ShowDbConfigWizard);
        }

        /// <summary>
        /// Selecting a service node expands it. A selection of any other node type leaves
        /// IsExpanded as it is.
        /// </summary>
        private void TreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var tv = sender as TreeView;
            var nodeSelected = tv.SelectedItem as ServiceTreeNodeViewModel;
            if (nodeSelected != null)
            {
                (tv.SelectedItem as BaseTreeNodeViewModel).IsExpanded = true;
            }
        }

        /// <summary>
        /// If called off the UI thread, it uses Send, which blocks the calling thread until the
        /// dialog has been closed on the UI thread. It then returns so the close is not done twice.
        /// A modal progress dialog runs a nested message loop, so this close can still be
        /// dispatched while the show call is waiting inside ShowDialog.
        /// </summary>
        private void OnCloseProgressDialog(string empty)
        {
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                // invoke OnShowProgressDialog method on UI thread...
                var context = new DispatcherSynchronizationContext(Application.Current.Dispatcher);
                SynchronizationContext.SetSynchronizationContext(context);
                context.Send(p => OnCloseProgressDialog((string)p), empty);
                return;
            }

            // Clearing the field after Close makes a repeated close message do nothing. A close
            // that arrives while no dialog is stored is also ignored.
            if (_progressDialog != null)
            {
                _progressDialog.Close();
                _progressDialog = null;
            }
        }

        /// <summary>
        /// If called off the UI thread, it uses Post, not Send, so the background caller is not
        /// blocked, and with a modal dialog it would otherwise wait until the dialog closed. The
        /// captured modal value is used and the null state argument is not.
        /// </summary>
        private void OnShowProgressDialog(bool modal)
        {
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                // invoke OnShowProgressDialog method on UI thread...
                var context = new DispatcherSynchronizationContext(Application.Current.Dispatcher);
                SynchronizationContext.SetSynchronizationContext(context);
                context.Post(p => OnShowProgressDialog(modal), null);
                return;
            }

            // The owner is the topmost modal window that WindowsManager reports, or the main
            // window when none is open. This keeps the progress dialog above whatever dialog
            // started the work.
            _progressDialog = new ProgressDialog
            {
                Owner = (WindowsManager.GetCurrentOpenedWindow() ?? WindowsManager.MainWindow)
            };
            // ShowDialog blocks here until OnCloseProgressDialog closes the window. Show returns
            // at once, so the dialog is refreshed and invalidated straight away to get it drawn
            // before the caller goes on.
            if (modal)
            {
                _progressDialog.ShowDialog();
            }
            else
            {
                _progressDialog.Show();

                _progressDialog.Refresh();
                _progressDialog.InvalidateVisual();
            }
        }

        private void ShowDbConfigWizard(string serviceName)
        {
            // Hands off entirely to DbConfigWizard with the main window as owner. Nothing is
            // returned or cleaned up here.
            DbConfigWizard.ShowWizard(Application.Current, WindowsManager.MainWindow, serviceName);
        }

        /// <summary>
        /// Runs the install wizard for the given server, then installs only if the wizard ends with
        /// DialogResult true. With ServerName "SRV01" the title becomes "Install Atlas Service to
        /// 'SRV01'". With an empty name it stays "Install Atlas Service".
        /// </summary>
        private void ShowInstallServiceWizard(ServerTreeNodeViewModel serverVm)
        {
            var wizardVm = new ServiceInstallWizardViewModel(serverVm);
            var wizardView = new ServiceInstallWizardView {DataContext = wizardVm};
            var title = "Install Atlas Service";
            if (!string.IsNullOrEmpty(serverVm.ServerName))
            {
                title = string.Format("{0} to '{1}'", title, serverVm.ServerName);
            }
            var window = WindowsManager.CreateWindow(title, wizardView, 750, 450, resizeMode: ResizeMode.CanResize);
            window.ShowInTaskbar = true;
            window.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/GeneratorsAdd.ico"));

            // Setting DialogResult on a window opened with ShowDialog closes it. This is how the
            // wizard view model ends the dialog without a reference to the window.
            wizardVm.RequestCloseWizard += result => { window.DialogResult = result; };

            WindowHelper.RemoveMinimizeAndMaximize(window);
            window.SizeToContent = SizeToContent.Manual;

            // ShowDialog returns null or false when the window is closed without the wizard
            // setting true. Only an explicit true goes on to install.
            var ok = window.ShowDialog();
            if (ok != null && ok.Value)
            {
                // don't allow the cursor to display as busy wait everywhere else...
                var cursor = Cursor;
                // The wait cursor is set on this control only, not through Mouse.OverrideCursor.
                // The finally block puts back the previous cursor even when the install throws.
                Cursor = Cursors.Wait;
                try
                {
                    // The install runs synchronously on the UI thread after the wizard window has
                    // closed. Any exception is reported in a standard MessageBox and not passed
                    // on, so Cleanup below still runs.
                    wizardVm.InstallService();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(string.Format("Error installing service: {0}", ex.Message), title,
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    Cursor = cursor;
                }
            }

            // Cleanup runs whether the wizard was confirmed, cancelled or the install failed.
            wizardVm.Cleanup();
        }

        /// <summary>
        /// select the tree when there is a right button down...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_MouseRightButtonDown(object sender, MouseEventArgs e)
        {
            // Select the item on mouse RIGHT-click
            var treeViewItem = sender as TreeViewItem;
            // Marking the event handled stops it from bubbling to enclosing TreeViewItems, so an
            // ancestor item handling the same event does not select itself in place of the item
            // that was clicked.
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                e.Handled = true;
            }
        }


        /// <summary>
        /// Show message box window - Run in main thread...
        /// </summary>
        /// <param name="atlasDialogMessage"></param>
        /// <returns></returns>
        private MessageBoxResultEnum ShowMessageBox(AtlasDialogMessage atlasDialogMessage)
        {
            // Off the UI thread, PostMsg chooses between Post, which does not wait, and Send,
            // which blocks until the user closes the dialog. With Post the caller gets
            // DefaultResult as it was before the dialog, and only Callback sees the choice. With
            // Send the re-entered call updates DefaultResult on the same message object, so the
            // return at the end reports the user's button.
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                if (atlasDialogMessage.PostMsg)
                {
                    // invoke method on UI thread...
                    var context = new DispatcherSynchronizationContext(Application.Current.Dispatcher);
                    SynchronizationContext.SetSynchronizationContext(context);
                    context.Post(p => ShowMessageBox(atlasDialogMessage), null);
                }
                else
                {
                    // invoke method on UI thread...
                    var context = new DispatcherSynchronizationContext(Application.Current.Dispatcher);
                    SynchronizationContext.SetSynchronizationContext(context);
                    context.Send(p => ShowMessageBox(atlasDialogMessage), null);
                }
            }
            else
            {
                // The dialog is owned by the topmost modal window, or by the main window when no
                // modal window is open, so it appears above the dialog that triggered it.
                var top = WindowsManager.GetCurrentOpenedWindow();
                if (top == null)
                    top = WindowsManager.MainWindow;

                var imageSource = string.Empty;
                var beepFlags = MessageBeepFlags.MB_OK;
                // Icon values not listed here leave the image empty and the beep at MB_OK, so such
                // a dialog shows no picture.
                switch (atlasDialogMessage.Icon)
                {
                    case MessageBoxImageEnum.Error:
                        imageSource = ERROR_IMAGE_SOURCE;
                        beepFlags = MessageBeepFlags.MB_ICONHAND;
                        break;
                    case MessageBoxImageEnum.Warning:
                        imageSource = ALERT_IMAGE_SOURCE;
                        beepFlags = MessageBeepFlags.MB_ICONEXCLAMATION;
                        break;
                    case MessageBoxImageEnum.Information:
                        imageSource = INFO_IMAGE_SOURCE;
                        beepFlags = MessageBeepFlags.MB_ICONASTERISK;
                        break;
                    case MessageBoxImageEnum.Question:
                        imageSource = QUESTION_IMAGE_SOURCE;
                        beepFlags = MessageBeepFlags.MB_YESNOCANCEL;
                        break;
                }

                var vm = new MessageBoxViewModel(atlasDialogMessage.Button, imageSource)
                {
                    Message = atlasDialogMessage.Content,
                    ShowDetails = false
                };
                var dlg = new Windows.MessageBox
                {
                    DataContext = vm
                };
                // CreateWindow is given 600 by 600, but SizeToContent then fits the window to the
                // message, limited to at most 800 wide and 600 high.
                var window = WindowsManager.CreateWindow(top, atlasDialogMessage.Caption, dlg, 600, 600, resizeMode: ResizeMode.NoResize);
                window.ResizeMode = ResizeMode.NoResize;
                window.SizeToContent = SizeToContent.WidthAndHeight;
                window.MaxWidth = 800;
                window.MaxHeight = 600;

                // An override cursor such as a busy wait would otherwise apply over the dialog, so
                // it is cleared while the dialog is open. Afterwards it is put back only while
                // MainWindow.CursorStackCount is above zero, so a wait cursor that has already
                // been released elsewhere stays cleared.
                var cursor = Mouse.OverrideCursor;
                if (cursor != null)
                {
                    Mouse.OverrideCursor = null;
                }

                MessageBeep(beepFlags);

                window.ShowDialog();

                // we need to keep track of which modal dialog is being opened...
                if (cursor != null && MainWindow.CursorStackCount > 0)
                {
                    Mouse.OverrideCursor = cursor;
                }

                // The button the user pressed is copied into the message before the view model is
                // cleaned up. The callback then receives the same value that this method returns.
                atlasDialogMessage.DefaultResult = vm.MessageBoxResult;
                vm.Cleanup();

                if (atlasDialogMessage.Callback != null)
                    atlasDialogMessage.Callback(atlasDialogMessage.DefaultResult);
            }

            return atlasDialogMessage.DefaultResult;
        }

        /// <summary>
        /// Shows a modal, topmost error dialog with an OK button and an expandable details section.
        /// Off the UI thread it re-enters itself through Send, so the reporting thread blocks until
        /// the user dismisses the dialog.
        /// </summary>
        private void DisplayErrorMessage(string notification, string details)
        {
            if ((Application.Current != null) && !Application.Current.Dispatcher.CheckAccess())
            {
                // invoke DisplayErrorMessage method in the UI thread...
                var context = new DispatcherSynchronizationContext(Application.Current.Dispatcher);
                SynchronizationContext.SetSynchronizationContext(context);
                context.Send(p => DisplayErrorMessage(notification, details), null);
            }
            else
            {
                // A null or empty notification is replaced with a generic text. The details are
                // passed through even when they are null.
                if (string.IsNullOrEmpty(notification))
                    notification = "An error has occured. Please refer to the Event logs for more details.";

                var vm = new MessageBoxViewModel(MessageBoxButtonEnum.OK, ERROR_IMAGE_SOURCE)
                {
                    Message = notification,
                    ShowDetails = true,
                    InnerMessageDetails = details
                };
                var dlg = new Windows.MessageBox
                {
                    DataContext = vm
                };
                // The width limit here is 600, not the 800 used by ShowMessageBox, and the window
                // uses the error image as its icon.
                var window = WindowsManager.CreateWindow("Error", dlg, 600, 600, resizeMode: ResizeMode.NoResize);
                window.ResizeMode = ResizeMode.NoResize;
                window.SizeToContent = SizeToContent.WidthAndHeight;
                window.MaxWidth = 600;
                window.MaxHeight = 600;
                // must force error popup to be the top window...
                window.Topmost = true;
                window.Icon = BitmapFrame.Create(new Uri(ERROR_IMAGE_SOURCE));
                // The override cursor is cleared and restored under the same CursorStackCount rule
                // as ShowMessageBox.
                var cursor = Mouse.OverrideCursor;
                if (cursor != null)
                {
                    Mouse.OverrideCursor = null;
                }

                MessageBeep(MessageBeepFlags.MB_ICONHAND);
                window.ShowDialog();

                // we need to keep track of which modal dialog is being opened...
                if (cursor != null && MainWindow.CursorStackCount > 0)
                {
                    Mouse.OverrideCursor = cursor;
                }

                vm.Cleanup();
            }
        }

        /// <summary>
        /// The tab index chooses which tab of the combined settings window opens first. The
        /// re-entry guard is checked before switching threads, so a request from any thread is
        /// dropped while this window or the configuration wizard is open.
        /// </summary>
        private void ShowServerConnectionSettingsWindow(int tabIndex)
        {
            if (_showingServerConnectionSettingsForm || _showingSvcMgrConfigWizard)
                return;

            if ((Application.Current != null) && !Application.Current.Dispatcher.CheckAccess())
            {
                // invoke method on UI thread...
                var context = new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher);
                SynchronizationContext.SetSynchronizationContext(context);
                context.Send(p=>ShowServerConnectionSettingsWindow(tabIndex), null);
                return;
            }

            // The OK button is collapsed and Cancel is relabelled Close, so the window can only be
            // dismissed and the ShowDialog result is not read.
            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow,
                Title = "Service Manager Settings",
                Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/NetworkConnectTo_32.png"))
            };
            window.BtnOk.Visibility = Visibility.Collapsed;
            window.BtnCancel.Content = "Close";

            // All three tab view models share the one static connection view model, so changes on
            // one tab are visible to the others through that shared object.
            var connectionVm = ViewModelLocator.ConnectionDetailsViewModelStatic;

            var svcMgrSettings = new EditSvcMgrSettingsViewModel(connectionVm);
            var svcActivation = new EditSvcMgrActivationViewModel(connectionVm, true, false);
            var addtlSettings = new EditSvcMgrAdditionalSettingsViewModel(connectionVm.GetServiceConfig());
            var vm =
                new EditAllSvcMgrSettingsViewModel(svcMgrSettings, svcActivation, addtlSettings, tabIndex);
            window.DataContext = vm;
            window.TheView.Content = new EditAllSvcMgrSettingsView();

            // Registering the window with WindowsManager makes it the top window that later
            // dialogs use as owner and that CloseWindow can act on.
            WindowsManager.AddModalWindow(window);

            // The flag is set just before the modal loop and cleared in finally, so an exception
            // from ShowDialog cannot leave future requests blocked for good.
            _showingServerConnectionSettingsForm = true;
            try
            {
                window.ShowDialog();
            }
            finally
            {
                _showingServerConnectionSettingsForm = false;
                vm.Cleanup();
            }

            // And remember - always ALWAYS cleanup...
            vm.Cleanup();
        }

        /// <summary>
        /// Shows only the activation page on its own, not the tabbed settings window. There is no
        /// re-entry guard here, so repeated messages each open a window once the previous one
        /// closes.
        /// </summary>
        private void ShowServerLicenseActivationSettingsWindow(string empty)
        {
            if ((Application.Current != null) && !Application.Current.Dispatcher.CheckAccess())
            {
                // invoke method on UI thread...
                var context = new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher);
                SynchronizationContext.SetSynchronizationContext(context);
                context.Send(p => ShowServerLicenseActivationSettingsWindow(empty), null);
                return;
            }

            var rows = new EditSvcMgrActivationView();
            var vm = new EditSvcMgrActivationViewModel(ViewModelLocator.ConnectionDetailsViewModelStatic, true, false);
            rows.DataContext = vm;
            // The initial size comes from the view's declared Width and Height, cast to int, and
            // SizeToContent then fits the window to its content. A view with no explicit size
            // would give NaN here, which the int cast does not guard against.
            var window = WindowsManager.CreateWindow("Server License Activation Settings",
                                                     rows, (int)rows.Width, (int)rows.Height, true,
                                                     ResizeMode.NoResize);
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/NetworkConnectTo_32.png"));

            window.ShowDialog();

            vm.Cleanup();
        }

        /// <summary>
        /// Returns early while a wizard is already open. Off the UI thread it re-enters itself
        /// through Send and blocks the caller until the wizard has closed.
        /// </summary>
        private void ShowSvcMgrConfigWizard(string empty)
        {
            if (_showingSvcMgrConfigWizard)
                return;

            if ((Application.Current != null) && !Application.Current.Dispatcher.CheckAccess())
            {
                // send action to the right thread if we're not on the right one
                var context = new DispatcherSynchronizationContext(Application.Current.Dispatcher);
                SynchronizationContext.SetSynchronizationContext(context);
                context.Send(p => ShowSvcMgrConfigWizard(empty), null);
                return;
            }

            // close server connection settings dialog
            if (_showingServerConnectionSettingsForm)
            {
                WindowsManager.CloseWindow(false);
                _showingServerConnectionSettingsForm = false;
            }

            var vm = new SvcMgrConfigWizardViewModel();
            var wizardView = new SvcMgrConfigWizardView {DataContext = vm};
            var window = WindowsManager.CreateWindow("Configure Atlas Management Studio", wizardView, 400, 400, true,
                                                     ResizeMode.NoResize);
            window.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/GeneratorsAdd.ico"));

            // The wizard view model ends the dialog by setting DialogResult, which closes the
            // modal window.
            vm.RequestCloseWizard += result => { window.DialogResult = result; };

            WindowHelper.RemoveMinimizeAndMaximize(window);
            WindowHelper.RemoveMinimizeAndMaximize(window);
            // Tags the wizard window with its own message token value so it can be recognised
            // among open windows.
            window.Tag = Constants.MessageToken.ShowSvcMgrConfigWizard;

            // The flag stays set for the whole modal loop and is cleared in finally, along with
            // view model cleanup, even if ShowDialog throws.
            _showingSvcMgrConfigWizard = true;
            try
            {
                window.ShowDialog();
            }
            finally
            {
                _showingSvcMgrConfigWizard = false;
                vm.Cleanup();
            }
        }

        /// <summary>
        /// No thread check is made here, so the message must be sent from the UI thread. A true
        /// dialog result maps to Yes, and false or null (closed without OK) maps to No.
        /// </summary>
        private void ShowEditServiceSettingsWindow(ShowDialogWindowMsg<ServiceViewModel> msg)
        {
            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow,
                Title = "Service Settings"
            };
            window.BtnOk.Content = StrSaveAndClose;
            // The tab number defaults to 1. When a Tag is present it must be a boxed int, or the unbox
            // throws InvalidCastException.
            var tabNumber = 1;
            if (msg.Tag != null)
            {
                tabNumber = (int)msg.Tag;
            }
            var vm = new EditServiceSettingsViewModel(msg.ParamObject, tabNumber);
            window.DataContext = vm;
            window.TheView.Content = new EditServiceSettingsView();

            WindowsManager.AddModalWindow(window);

            // ShowDialog blocks until the window closes, so DialogResult is set before the
            // sender's Send call returns.
            msg.DialogResult = window.ShowDialog() == true ? MessageBoxResultEnum.Yes : MessageBoxResultEnum.No;

            vm.Cleanup();
        }

        /// <summary>
        /// Wraps the sender's groups view model in a new selection view model that this method owns
        /// and cleans up.
        /// </summary>
        private void ShowSelectUserGroupsWindow(ShowDialogWindowMsg<ServiceUserGroupsViewModel> msg)
        {
            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow,
                Title = "Select User Groups"
            };
            window.BtnOk.Content = StrSaveAndClose;
            var vm = new SelectUserGroupsViewModel(msg.ParamObject);

            // When no groups are left to add, the OK button is hidden, not collapsed, so it keeps
            // its space in the layout. Only Close is then available, which gives a No result.
            window.BtnOk.Visibility = vm.AvailableUserGroups.Any()
                                          ? Visibility.Visible
                                          : Visibility.Hidden;

            window.DataContext = vm;
            window.TheView.Content = new SelectUserGroupsView();

            WindowsManager.AddModalWindow(window);

            msg.DialogResult = window.ShowDialog() == true ? MessageBoxResultEnum.Yes : MessageBoxResultEnum.No;

            vm.Cleanup();
        }

        private void ShowEditUserGroupSettingsWindow(ShowDialogWindowMsg<UserGroupViewModel> msg)
        {
            // A null or empty group name means a new group is being added, and the title changes
            // to match. ParamObject, UserGroupSettings and UserGroup must all be non-null or this
            // throws before any window opens.
            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow,
                Title = (string.IsNullOrEmpty(msg.ParamObject.UserGroupSettings.UserGroup.Name))
                            ? "Add new User Group"
                            : "Edit User Group Settings"
            };
            window.BtnOk.Content = StrSaveAndClose;
            var vm = new EditUserGroupSettingsViewModel(msg.ParamObject);
            window.DataContext = vm;
            window.TheView.Content = new EditUserGroupPermissionsView();

            WindowsManager.AddModalWindow(window);

            msg.DialogResult = window.ShowDialog() == true ? MessageBoxResultEnum.Yes : MessageBoxResultEnum.No;

            vm.Cleanup();
        }

        private void ShowSelectUsersWindow(ShowDialogWindowMsg<SelectUsersViewModel> msg)
        {
            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow,
                Title = "Select Users",
                Height = 600,
                Width = 720,
                Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/FindPeople.ico"))
            }; 
            window.BtnOk.Content = StrSaveAndClose;
            window.SizeToContent = SizeToContent.Width;
            // The view model belongs to the sender, but this handler calls Cleanup on it. By the
            // time Send returns, the sender's object has already been cleaned up, so it should
            // read the selection from DialogResult and whatever state Cleanup leaves behind.
            var vm = msg.ParamObject;

            window.DataContext = vm;
            window.TheView.Content = new SelectUsersView();

            window.ResizeMode = ResizeMode.CanResize;
            WindowsManager.AddModalWindow(window);

            msg.DialogResult = window.ShowDialog() == true ? MessageBoxResultEnum.Yes : MessageBoxResultEnum.No;

            vm.Cleanup();
        }

        private void ShowSelectLicensedUsersWindow(ShowDialogWindowMsg<SelectLicensedUsersViewModel> msg)
        {
            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow,
                Title = "Select Licensed Users",
                Height = 600,
                Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/FindPeople.ico"))
            };
            window.BtnOk.Content = StrSaveAndClose;
            window.SizeToContent = SizeToContent.Width;

            // Same ownership as the user selection window: the sender's view model is bound
            // directly and cleaned up here after the dialog closes.
            var vm = msg.ParamObject;
            window.DataContext = vm;
            window.TheView.Content = new SelectLicensedUsersView();

            window.ResizeMode = ResizeMode.CanResize;
            WindowsManager.AddModalWindow(window);

            msg.DialogResult = window.ShowDialog() == true ? MessageBoxResultEnum.Yes : MessageBoxResultEnum.No;

            vm.Cleanup();
        }

        /// <summary>
        /// Lists unassigned server license keys. Unlike the other selection windows, the OK button
        /// keeps its default caption.
        /// </summary>
        private void ShowSelectServiceLicenseKeyWindow(ShowDialogWindowMsg<UnassignedServicesViewModel> msg)
        {
            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow,
                Title = "Unassigned Server License Keys",
                Height = 400
            };
            window.SizeToContent = SizeToContent.Width;

            var vm = msg.ParamObject;
            window.DataContext = vm;
            window.TheView.Content = new UnassignedServicesView();

            window.ResizeMode = ResizeMode.CanResize;
            WindowsManager.AddModalWindow(window);

            msg.DialogResult = window.ShowDialog() == true ? MessageBoxResultEnum.Yes : MessageBoxResultEnum.No;

            vm.Cleanup();
        }


        /// <summary>
        /// Lets a string-token message reuse the optional-parameter overload. The payload is
        /// ignored and no server details are pre-filled.
        /// </summary>
        private void ShowAddServicesWindow(string empty)
        {
            ShowAddServicesWindow();
        }

        private void ShowAddServicesWindow(IServiceConfig serviceconfig = null)
        {
            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow,
                Title = "Add services",
                Icon = BitmapFrame.Create(
                    new Uri(@"pack://application:,,,/CyriRen.Atlas6.ManagementStudio;component/Images/GeneratorsAdd.ico")),
                BtnOk = {Content = StrSaveAndClose},
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanResize
            };
            // With a service config, the new view model starts with that server name and port.
            // Without one, both keep the view model's defaults. The dialog result is not read, so
            // any save has to happen inside the view model.
            var vm = serviceconfig != null ? new AddServicesViewModel
                                                    {
                                                        ServerName = serviceconfig.ServerName,
                                                        Port = serviceconfig.ServicePort
                                                    } : new AddServicesViewModel();
            window.DataContext = vm;
            window.TheView.Content = new AddServicesView();

            WindowsManager.AddModalWindow(window);
            window.ShowDialog();

            vm.Cleanup();
        }

        /// <summary>
        /// The same view model type drives both backup and restore, and IsRestore only chooses the
        /// title. Retval is true only when the dialog closes with OK.
        /// </summary>
        private void ShowServerConfigArchiverWindow(AtlasNotificationMessage<ServerConfigArchiverViewModel> msg)
        {
            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow
            };
            window.ResizeMode = ResizeMode.CanResize;

            var vm = msg.Content;
            if (vm.IsRestore)
            {
                window.Title = "Restore Settings";
            }
            else
            {
                window.Title = "Backup Settings";
            }
            window.DataContext = vm;
            window.TheView.Content = new ServerConfigArchiverView();

            WindowsManager.AddModalWindow(window);
            // If OK button is hit, save & close dialog...
            msg.Retval = window.ShowDialog() == true;

            vm.Cleanup();
        }

    /// <summary>
    /// Retval is written only when the user confirms. On cancel it keeps whatever value the sender
    /// put there, so senders should set a default before sending.
    /// </summary>
    private void ShowSelectBackupFileWindow(AtlasNotificationMessage<SelectBackupFileViewModel> msg)
    {
        var window = new OkOrCancelEditWnd
        {
            Owner = WindowsManager.MainWindow
        };
        window.ResizeMode = ResizeMode.CanResize;

        var vm = msg.Content;
        if (vm.IsRestore)
        {
            window.Title = "Select restore file";
        }
        else
        {
            window.Title = "Select backup file";
        }
        window.DataContext = vm;
        window.TheView.Content = new SelectBackupFileView();

        WindowsManager.AddModalWindow(window);
        // If OK button is hit, save & close dialog...
        if (window.ShowDialog() == true)
        {
            msg.Retval = vm.SelectedFile;
        }

        vm.Cleanup();
    }

        /// <summary>
        /// Marshals to the UI thread with Send, so a background sender blocks until the dialog
        /// closes and can then read DialogResult. The window has a fixed width of 320 and takes its
        /// height from the content.
        /// </summary>
        private void ShowEnterEmailWindow(ShowDialogWindowMsg<EnterEmailViewModel> msg)
        {
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                // invoke method on UI thread...
                var context = new DispatcherSynchronizationContext(Application.Current.Dispatcher);
                SynchronizationContext.SetSynchronizationContext(context);
                context.Send(p => ShowEnterEmailWindow(msg), null);
                return;
            }

            var window = new OkOrCancelEditWnd
            {
                Owner = WindowsManager.MainWindow,
                Title = "Need User's Email",
                Width = 320
            };
            var vm = msg.ParamObject;
            window.DataContext = vm;
            window.TheView.Content = new EnterEmailView();
            window.SizeToContent = SizeToContent.Height;

            window.ResizeMode = ResizeMode.NoResize;
            WindowsManager.AddModalWindow(window);

            msg.DialogResult = window.ShowDialog() == true ? MessageBoxResultEnum.Yes : MessageBoxResultEnum.No;

            vm.Cleanup();
        }

        /// <summary>
        /// Same threading as the email prompt above. The window starts at 530 by 600, can be
        /// resized, and turns off SizeToContent so that explicit size is kept.
        /// </summary>
        private void ShowEditUsersEmailWindow(ShowDialogWindowMsg<EditUsersEmailViewModel> msg)
        {
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                // invoke method on UI thread...
                var context = new DispatcherSynchronizationContext(Application.Current.Dispatcher);
                SynchronizationContext.SetSynchronizationContext(context);
                context.Send(p => ShowEditUsersEmailWindow(msg), null);
                return;
            }

            var window = new OkOrCancelEditWnd
                             {
                                 Owner = WindowsManager.MainWindow,
                                 Title = "Provide User Email Addresses",
                                 Height = 600,
                                 Width = 530
                             };
            window.SizeToContent = SizeToContent.Manual;

            var vm = msg.ParamObject;
            window.DataContext = vm;
            window.TheView.Content = new EditUsersEmailView();

            window.ResizeMode = ResizeMode.CanResize;
            WindowsManager.AddModalWindow(window);

            msg.DialogResult = window.ShowDialog() == true ? MessageBoxResultEnum.Yes : MessageBoxResultEnum.No;

            vm.Cleanup();
        }
    }
}
