/*
 * Builds the wizard window around its view model and answers, through the default Messenger, the
 * requests the view models send by token: closing dialogs, opening the new-project, save-file,
 * folder and editor windows, confirming and running long jobs, writing output, showing errors and
 * message boxes, and setting the wait cursor. Results go back on the message itself, through
 * DialogResult, Execute or ProcessCallback. The output, error, message box and cursor handlers do
 * their UI work through Dispatcher.Invoke. OnClosed removes every registration and cleans up the
 * view model, so a closed wizard stops answering.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common.UserInterface;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard;
using CyriRen.Atlas6.Designer.DB.Views.Classes;
using CyriRen.Atlas6.Designer.DB.Views.Views.Editor;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using Constants = CyriRen.Atlas6.Designer.DB.MVM.Constants;
using DbConstants = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Constants;

namespace CyriRen.Atlas6.Designer.DB.Views
{
    /// <summary>
    /// The DB designer's wizard window (DbConfigWizardViewModel). It is the designer's view layer:
    /// it answers the dialog, file, editor and output requests the view models send.
    /// </summary>
    public partial class DbConfigWizard
    {
        private readonly DbConfigWizardViewModel _vm;

        private DbConfigWizard(string serviceName)
        {
            InitializeComponent();
            // serviceName is null when the wizard runs as its own program and names one DB service
            // when Management Studio opens it.
            _vm = new DbConfigWizardViewModel(serviceName, Dispatcher);
            // The result the view model passes is ignored; the window just closes.
            _vm.RequestCloseWizard += result => Close();
            DataContext = _vm;

            // Dialogs the view models close by sending their result.
            foreach (var token in new[] { Constants.MessageToken.DIALOG_CLOSE, Constants.MessageToken.CloseActiveDocument,
                Constants.MessageToken.CloseCreateNewLabeldWindow, Constants.MessageToken.CloseSelectFieldWindow, Constants.MessageToken.CloseTableSelector })
            {
                // A bool sent under any of these tokens goes to WindowsManager.CloseWindow.
                Messenger.Default.Register<bool>(this, token, WindowsManager.CloseWindow);
            }
            Messenger.Default.Register<bool>(this, DbConstants.MessageToken.CloseWindow, WindowsManager.CloseWindow);

            Messenger.Default.Register<ShowDialogWindowMsg<ProjectProperties>>(this, Constants.MessageToken.SHOW_NEW_PROJECT_WIZARD, ShowNewAtlasProjectWindow);
            Messenger.Default.Register<AtlasNotificationMessageAction<FileDialogSettings, FileDialogSettings>>(this, Constants.MessageToken.SHOW_SAVE_FILE_DIALOG, ShowSaveFileDialog);
            Messenger.Default.Register<AtlasNotificationMessageAction<FolderBrowserDialogSettings, FolderBrowserDialogSettings>>(this, Constants.MessageToken.SelectFolder, ShowFolderBrowserDialog);
            Messenger.Default.Register<ProjectProperties>(this, Constants.MessageToken.SHOW_DATAADAPTER_DESIGNER, ShowDbConfigEditor);

            // Long jobs: generating asks first, publishing runs at once; both report to the output box.
            Messenger.Default.Register<Action>(this, Constants.MessageToken.Alert, callback =>
            {
                // Only OK runs the job; Cancel drops the callback without notice.
                if (MessageBox.Show(this, "Generating the assembly may take a few minutes. Continue?", Title, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    callback();
                }
            });
            // Publishing runs the callback at once, on the thread that sent the message.
            Messenger.Default.Register<Action>(this, DbConstants.MessageToken.PublishProject, callback => callback());
            Messenger.Default.Register<string>(this, Constants.MessageToken.ConsoleOutput, AppendOutput);
            Messenger.Default.Register<string>(this, DbConstants.MessageToken.Output, AppendOutput);

            // object[] lets tokens from both constant classes share one loop.
            foreach (var token in new object[] { Constants.MessageToken.AtlasError, Constants.MessageToken.COMMON_EXCEPTION_OCCURRED, Constants.MessageToken.DesignerWriteError,
                Constants.MessageToken.ShowWarning, Constants.MessageToken.ErrorMessage, DbConstants.MessageToken.Exception })
            {
                Messenger.Default.Register<NotificationMessage<Exception>>(this, token, ShowError);
            }
            // Registered without a token, so it answers AtlasDialogMessage sent without one.
            Messenger.Default.Register<AtlasDialogMessage>(this, ShowDialogMessage);

            // The string payload is ignored; the cursor is set on the window's dispatcher.
            Messenger.Default.Register<string>(this, Constants.MessageToken.SetOverRideWaitCursor, s => Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait));
            Messenger.Default.Register<string>(this, Constants.MessageToken.ResetOverRideWaitCursor, s => Dispatcher.Invoke(() => Mouse.OverrideCursor = null));
        }

        /// <summary>
        /// The designer program's start: the wizard is the application's main window.
        /// </summary>
        public static void ShowWizard(Application application)
        {
            var wizard = new DbConfigWizard(null);
            application.MainWindow = wizard;
            // Show returns at once; the application keeps running while its main window is open.
            wizard.Show();
        }

        /// <summary>
        /// Management Studio's start: a modal wizard for one DB service.
        /// </summary>
        public static void ShowWizard(Application application, Window owner, string serviceName)
        {
            var wizard = new DbConfigWizard(serviceName) { Owner = owner };
            // ShowDialog blocks until the wizard closes, owned by the Management Studio window.
            wizard.ShowDialog();
        }

        private void ShowNewAtlasProjectWindow(ShowDialogWindowMsg<ProjectProperties> msg)
        {
            var wnd = new NewAtlasProjectWnd();
            var vm = new NewAtlasProjectViewModel(msg.ParamObject);
            wnd.DataContext = vm;
            // The window is registered with WindowsManager before ShowDialog, which blocks until
            // it closes.
            WindowsManager.AddModalWindow(wnd);
            wnd.Owner = this;
            WindowHelper.RemoveMinimizeAndMaximize(wnd);
            // true maps to OK; false or null, a close without a result, maps to Cancel.
            msg.DialogResult = wnd.ShowDialog() == true ? MessageBoxResultEnum.OK : MessageBoxResultEnum.Cancel;
            vm.Cleanup();
        }

        private void ShowSaveFileDialog(AtlasNotificationMessageAction<FileDialogSettings, FileDialogSettings> msg)
        {
            var settings = msg.Content;
            // OverwritePrompt is off, so picking an existing file asks nothing.
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = settings.Title,
                DefaultExt = settings.DefaultExt,
                Filter = settings.Filter,
                FileName = settings.FileName ?? string.Empty,
                OverwritePrompt = false
            };
            // Owned by the topmost open dialog if there is one. On cancel the settings stay as
            // they were and the callback is never run.
            if (dlg.ShowDialog(WindowsManager.GetCurrentOpenedWindow() ?? this) == true)
            {
                settings.FileName = dlg.FileName;
                settings.FileNames = dlg.FileNames;
                msg.Execute(settings);
            }
        }

        private void ShowFolderBrowserDialog(AtlasNotificationMessageAction<FolderBrowserDialogSettings, FolderBrowserDialogSettings> msg)
        {
            var settings = msg.Content;
            // The WinForms dialog is disposed by the using block and is shown without an owner.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = settings.Description,
                SelectedPath = settings.SelectedPath ?? string.Empty,
                ShowNewFolderButton = settings.ShowNewFolderButton
            })
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    settings.SelectedPath = dlg.SelectedPath;
                    msg.Execute(settings);
                }
            }
        }

        private void ShowDbConfigEditor(ProjectProperties projectProperties)
        {
            var wnd = new DbConfigEditorWnd(projectProperties);
            var vm = new DbConfigEditorViewModel(Dispatcher, projectProperties);
            wnd.DataContext = vm;
            WindowsManager.AddModalWindow(wnd);
            wnd.Owner = this;
            // The editor window and its view model are cleaned up only after ShowDialog returns.
            wnd.ShowDialog();
            wnd.Cleanup();
            vm.Cleanup();
        }

        private void AppendOutput(string text)
        {
            // A null line marks the end of a job's output.
            if (text != null)
            {
                // Each line goes in with its own newline, on the window's dispatcher.
                Dispatcher.Invoke(() => OutputBox.AppendText(text + Environment.NewLine));
            }
        }

        private void ShowError(NotificationMessage<Exception> msg)
        {
            // Shows the notification and, on the next line, the exception's message; Content must
            // not be null.
            Dispatcher.Invoke(() => MessageBox.Show(this, msg.Notification + Environment.NewLine + msg.Content.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error));
        }

        private void ShowDialogMessage(AtlasDialogMessage msg)
        {
            Dispatcher.Invoke(() =>
            {
                // The casts rely on the message's button, icon and result enums sharing numeric
                // values with the WPF MessageBox enums.
                var result = MessageBox.Show(WindowsManager.GetCurrentOpenedWindow() ?? this, msg.Content, msg.Caption,
                    (MessageBoxButton)msg.Button, (MessageBoxImage)msg.Icon);
                // The callback gets the answer on the UI thread, inside the Invoke.
                msg.ProcessCallback((MessageBoxResultEnum)result);
            });
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Unregister drops every token this window registered, including the close tokens.
            Messenger.Default.Unregister(this);
            _vm.Cleanup();
        }
    }
}
