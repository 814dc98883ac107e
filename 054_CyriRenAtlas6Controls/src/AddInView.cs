/*
 * Implements the IAddInView user-interface services: message boxes, error reporting, file pickers,
 * popup, pick-control and progress dialogs, and project thumbnails. Error and info messages are
 * queued on the current thread's dispatcher rather than shown inline, while error details go to
 * the event log at once. Dialog work is handed to PopupDialog2, PopupDialog and ProjectRenderer,
 * and the Title built in the constructor is the caption of the error and info messages.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.Controls.Projects;
using CommonServiceLocator;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;

namespace CyriRen.Atlas6.Controls
{
    public class AddInView : IAddInView
    {
        /// <summary>
        /// Sets the Telerik theme through a static property, so it applies to all Telerik controls
        /// in the application, not just this view, and builds the caption from the Atlas version
        /// number.
        /// </summary>
        public AddInView()
        {
            Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Windows8Theme();
            Title = $"Atlas {CyriRen.Atlas6.Common.PCL.AtlasVersion.VersionNumber()}";
        }

        public string Title { get; set; }

        /// <summary>
        /// Walks an exception and its InnerException chain, outermost first; a null start yields
        /// nothing. For A wrapping B wrapping C the sequence is A, B, C. Only InnerException is
        /// followed, so an AggregateException contributes just its first inner exception.
        /// </summary>
        private IEnumerable<Exception> AggregateExceptions(Exception e)
        {
            if (e != null)
            {
                yield return e;

                foreach (var inner in AggregateExceptions(e.InnerException))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>
        /// Invokes MessageBox to display error message and list of exceptions to the user.
        /// </summary>
        /// <param name="message">The message displayed to the user.</param>
        /// <param name="exceptions">List of exceptions to be display.</param>
        public void ShowErrorMessage(string message, params Exception[] exceptions)
        {
            // The full text with stack traces goes only to the event log; the separator is placed
            // between exceptions, not after each one.
            var additionalInfo = string.Join("=====================",
                    exceptions.Select(e => $"{e.Message}\r\n{e.ToString()}"));

            // The user sees only messages: each passed exception adds one line per exception in
            // its chain, so 'Save failed' wrapping 'Disk full' gives two lines.
            var messageList = string.Join(Environment.NewLine,
                exceptions.Select(e =>
                        string.Join(Environment.NewLine,
                        AggregateExceptions(e)
                            .Select(i => i.Message))));

            var errorMessage = message + Environment.NewLine + messageList;

            // Queued on the calling thread's dispatcher, so the box appears only when that
            // dispatcher runs it after this method returns, and the event log write below is not
            // held up by the modal box.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage(errorMessage, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }));

            try
            {
                AtlasEventLog.Write($"Exceptions.\r\n{errorMessage}\r\n{additionalInfo}", new AggregateException(exceptions), EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                // If the event log write fails, that failure is shown at once instead of being
                // rethrown.
                MessageBox.Show($"Failed to log exception event viewer\r\n{ex.Message}\r\n{ex.StackTrace}", Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void ShowInfoMessage(string message)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                ShowMessage(message, Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }));
        }

        public MessageBoxResult ShowMessage(string message, string title, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(message, title, button, icon);
        }

        public FileInfo ShowSaveDialog(string title, string extension)
        {
            return ShowSaveDialog(title, extension, string.Empty);
        }

        public FileInfo ShowSaveDialog(string title, string extension, string fileName)
        {
            var dialog = new SaveFileDialog()
            {
                Title = title,
                Filter = extension,
                FileName = fileName
            };

            // ShowDialog returns a nullable bool and only true means the user confirmed;
            // cancelling makes this method return null, so callers must check for null.
            if (dialog.ShowDialog() == true)
            {
                return new FileInfo(dialog.FileName);
            }

            return null;
        }

        public FileInfo ShowOpenDialog(string title, string extension)
        {
            var dialog = new OpenFileDialog()
            {
                Title = title,
                Filter = extension
            };

            if (dialog.ShowDialog() == true)
            {
                return new FileInfo(dialog.FileName);
            }

            return null;
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            PopupDialog2.ShowDialog(parameter);
        }

        public void ShowPickControlDialog(PickControlViewModel viewModel)
        {
            var parameter = new ShowDialogParameter(viewModel)
                .SetTitle("PICK CONTROL")
                .SetSize(640, 500);

            var dialog = PopupDialog2.Create(parameter);

            dialog.ShowDialog();
        }

        /// <summary>
        /// Shows a modal progress window bound to progressViewModel and runs action from its Loaded
        /// handler, so the work starts only once the window is up; the call returns when the dialog
        /// closes.
        /// </summary>
        public void ShowProgressDialog(object progressViewModel, Action action)
        {
            var dialog = new PopupDialog()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Width = 300,
                MinHeight = 100,
                Height = 100,
                DataContext = progressViewModel,
            };
            dialog.Loaded += (d, e) =>
            {
                action.Invoke();
            };

            // Make progress dialog relative to main window
            var sl = ServiceLocator.Current;
            var vm = progressViewModel as ProgressViewModel;
            // The dialog gets the main window as owner only when a service locator exists, the
            // view model is a ProgressViewModel and SetParentWindow is set; otherwise it stays
            // centred on screen with no owner.
            if (sl != null && vm != null && vm.SetParentWindow)
            {
                var mainWindow = sl.GetInstance<IMainWindow>();
                mainWindow?.SetWindowOwner(dialog);
            }

            dialog.ShowDialog();
        }

        /// <summary>
        /// Returns null when rendering fails, because ProjectRenderer logs the error and swallows
        /// it.
        /// </summary>
        public CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Image RenderProject(Project project)
        {
            return new ProjectRenderer().Render(project);
        }
    }
}
