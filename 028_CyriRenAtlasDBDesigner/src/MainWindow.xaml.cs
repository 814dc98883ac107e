/*
 * Serves as the view-side end of MVVM Light messaging. View models send messages tagged with
 * tokens, and this window responds by opening modal dialogs, file and folder pickers or message
 * boxes, or by closing itself. Pickers return the chosen path through the message's callback only
 * when the user confirms. One field tracks the current New Project, Preferences or Publish window
 * so that later close messages can reach it. All handlers are registered in the constructor, and
 * view model cleanup runs when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel;
using CyriRen.Atlas.DBDesigner.View;
using static CyriRen.Atlas.DBDesigner.MVM.Constants;
using CyriRen.Atlas40.AtlasCommon;


namespace CyriRen.Atlas.DBDesigner
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Refers to the most recently opened New Project, Preferences or Publish window. The close
        /// handlers call Close on it, so they assume one of those windows has already been opened.
        /// </summary>
        Window _modalWindow = null;

        public MainWindow()
        {
            this.Title = Atlas40.AtlasCommon.AtlasVersion.VersionTitle("DB Designer");
            this.InitializeComponent();
            // Cleanup runs however the window closes, whether the user closes it or the
            // exit-application message does.
            this.Closing += (s, e) =>
            {
                ViewModelLocator.Cleanup();
            };
            // The string payload is ignored, so any message sent under this token closes the
            // window.
            Messenger.Default.Register<string>(this, MessageToken.ExitApplicationCommand, (message) => this.Close());
            Messenger.Default.Register<CyriRen.Atlas.DBDesigner.MVM.ViewModel.MainViewModel>(this, MessageToken.CreateNewProjectView, (msg) =>
            {
                _modalWindow = new NewProject();
                // ShowDialog blocks, so this handler does not return until the dialog closes.
                _modalWindow.ShowDialog();
            });
            // Both close tokens close whichever window the field currently holds, not specifically
            // the one that matches the token.
            Messenger.Default.Register<ProjectProperties>(this, MessageToken.CloseNewProjectView, (msg) => _modalWindow.Close());
            Messenger.Default.Register<ProjectProperties>(this, MessageToken.ClosePreferencesView, (projectProperties) => _modalWindow.Close());
            Messenger.Default.Register<ProjectProperties>(this, MessageToken.CreatePreferencesView, (projectProperties) =>
            {
                _modalWindow = new Preferences();
                // The broadcast goes out after the Preferences window is constructed and before it
                // is shown. Anything that registered for the broadcast during construction
                // therefore receives the properties first.
                Messenger.Default.Send<ProjectProperties>(projectProperties, MessageToken.BroadcastProjectProperties);
                _modalWindow.ShowDialog();
            }
            );
            Messenger.Default.Register<ProjectProperties>(this, MessageToken.CreatePublishView, (projectProperties) =>
            {
                _modalWindow = new PublishView();
                Messenger.Default.Send<ProjectProperties>(projectProperties, MessageToken.BroadcastProjectProperties);
                _modalWindow.ShowDialog();
            }
           );
            //Register for Label Selector
            Messenger.Default.Register<Type>(this, MessageToken.CreateLabelSelectorView, (viewModelType) =>
            {
                var labelSelector = new CyriRen.Atlas.DBDesigner.View.LabelSelector();
                // The selector is not stored in the shared field, so close messages do not reach
                // it. The source type is set on the static view model before the dialog opens.
                ViewModelLocator.LabelSelectorViewModelStatic.SourceViewModelType = viewModelType;
                labelSelector.ShowDialog();
            }
            );

            //Register messages for Open and Save file
            Messenger.Default.Register<NotificationMessageAction<string>>(this, MessageToken.CreateOpenFileDialog, (callback) =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // ShowDialog returns a nullable bool. On cancel the callback is never invoked, so
                // the requester gets no reply.
                if (openFileDialog.ShowDialog() == true)
                    callback.Execute(openFileDialog.FileName);
            });

            Messenger.Default.Register<NotificationMessageAction<string>>(this, MessageToken.CreateOpenLlblGenProjectFileDialog, (callback) =>
            {
                // Limits the choice to a single existing file with the llblgenproj extension.
                OpenFileDialog openFileDialog = new OpenFileDialog()
                {
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = "*.llblgenproj",
                    Multiselect = false,
                    Filter = "LlblGen Project File(*.llblgenproj)|*.llblgenproj"
                };
                if (openFileDialog.ShowDialog() == true)
                    callback.Execute(openFileDialog.FileName);
            });

            Messenger.Default.Register<NotificationMessageAction<string>>(this, MessageToken.CreateOpenAtlasProjectFileDialog, (callback) =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog()
                {
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = "*.atlasproj",
                    Multiselect = false,
                    Filter = "Atlas Project File(*.atlasproj)|*.atlasproj"
                };
                if (openFileDialog.ShowDialog() == true)
                    callback.Execute(openFileDialog.FileName);
            });

            Messenger.Default.Register<NotificationMessageAction<string>>(this, MessageToken.CreateSaveFileDialog, (callback) =>
            {
                // Only the atlasproj filter applies here, and the chosen path is passed back
                // without checking that the file exists.
                var saveFileDialog = new SaveFileDialog()
                {
                    DefaultExt = "*.atlasproj",
                    Filter = "Atlas Project File(*.atlasproj)|*.atlasproj"
                };
                if (saveFileDialog.ShowDialog() == true)
                    callback.Execute(saveFileDialog.FileName);
            });

            Messenger.Default.Register<NotificationMessageAction<string>>(this, MessageToken.CreateOpenFolderDialog, (callback) =>
            {
                var outputFolderDialog = new FolderBrowserDialog();;
                // This is the Windows Forms dialog, so its result is compared with DialogResult.OK
                // rather than true.
                if (outputFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    callback.Execute(outputFolderDialog.SelectedPath);
            });

            // Shows the exception message, or the full ToString text when the message is null or
            // empty.
            Messenger.Default.Register<Exception>(this, MessageToken.Exception, (ex) => 
                MessageBox.Show(!String.IsNullOrEmpty(ex.Message) ? ex.Message : ex.ToString()));
        }
    }
}
