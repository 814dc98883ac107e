/*
 * ShowModal hosts each view model in a plain window owned by the main window and blocks in
 * ShowDialog until that window closes. The _modalWindows stack mirrors the nesting of open
 * dialogs, so CloseModalWindow reaches the innermost one. File and folder pickers return null when
 * cancelled, and error reporting and client start resolve their services from the locator on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.DesktopClient.MVM;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement;

namespace CyriRen.Atlas6.DesktopClient.Shared.Services
{
    /// <summary>
    /// Shows the desktop client's dialogs as modal windows over the main window, each view model
    /// in the view registered for it. A dialog view model closes its window through CloseRequest;
    /// the others through CloseModalWindow, which closes the last one opened.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Open-file filter in "label|pattern" form, so only *.atlas6proj files are listed.
        /// </summary>
        private const string ProjectFilter = "Atlas 6 Projects (*.atlas6proj)|*.atlas6proj";
        /// <summary>
        /// Windows currently shown by ShowModal, with the innermost on top.
        /// </summary>
        private readonly Stack<Window> _modalWindows = new Stack<Window>();

        /// <summary>
        /// The current locator is cast to ISimpleIoc on each use, and the cast throws if the
        /// registered locator is not one.
        /// </summary>
        private static ISimpleIoc Ioc => (ISimpleIoc)ServiceLocator.Current;

        public void ShowNewProjectDialog(IWorkspace currentWorkspace)
        {
            ShowModal(new NewProjectViewModel(Ioc, this, currentWorkspace), "New Presentation", null);
        }

        public string ShowFolderBrowserDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The using block disposes the Windows Forms dialog, and any result other than OK,
                // such as Cancel, yields null.
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        public void CloseModalWindow()
        {
            // Does nothing when no dialog is open. Peek leaves the window on the stack, and
            // ShowModal's finally block pops it once ShowDialog returns.
            if (_modalWindows.Any())
            {
                _modalWindows.Peek().Close();
            }
        }

        public void ShowNewPageDialog(ProjectViewModel projectViewModel)
        {
            ShowModal(new NewPageViewModel(Ioc, this, projectViewModel), "New Page", null);
        }

        public string ShowOpenFileDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = ProjectFilter };
            // ShowDialog returns bool?, so comparing with true treats both false and null as no
            // file chosen.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        public void ShowErrorMessageAndExit(string error)
        {
            MessageBox.Show(error, "Atlas", MessageBoxButton.OK, MessageBoxImage.Error);
            // MessageBox.Show blocks until it is dismissed, so the process ends with exit code 0
            // only after the user has seen the error.
            Environment.Exit(0);
        }

        public void ShowErrorMessage(string error, Exception exception = null)
        {
            // The add-in view takes an array of exceptions, which is empty when none is given and
            // has one element otherwise.
            ServiceLocator.Current.GetInstance<IAddInView>().ShowErrorMessage(error, exception == null ? new Exception[0] : new[] { exception });
        }

        public void StartDesktopClient(DesktopClientStartOptions options)
        {
            ServiceLocator.Current.GetInstance<MainViewModel>().Start(options);
        }

        public void ShowSaveAsDialog(ProjectSaveAsViewModel saveAs)
        {
            ShowModal(saveAs, saveAs.Title, null);
        }

        public void ShowPublishDialog(PublishProjectViewModel publishProjectViewModel)
        {
            ShowModal(publishProjectViewModel, "Publish", null);
        }

        public void ShowRenameDialog(RenameProjectViewModel viewModel)
        {
            ShowModal(viewModel, "Rename", null);
        }

        public void ShowNewProjectVersionDialog(Action<NewProjectVersionViewModel> applyCallback)
        {
            ShowModal(new NewProjectVersionViewModel(applyCallback), "New Version", null);
        }

        public void ShowRevertToVersionDialog(IEnumerable<ProjectVersion> projectVersions, Action<ProjectVersion> applyCallback)
        {
            ShowModal(new RevertToVersionViewModel(projectVersions, applyCallback), "Revert To Version", null);
        }

        public void ShowManageVersionsDialog(IEnumerable<ProjectVersion> projectVersions, Action<IEnumerable<ProjectVersion>> applyCallback, Action<ProjectVersion> exportCallback)
        {
            ShowModal(new ManageVersionsViewModel(projectVersions, applyCallback, exportCallback), "Manage Versions", null);
        }

        public void ShowCopyPageDialog(CopyPageWizardViewModel copyPageWizardViewModel)
        {
            ShowModal(copyPageWizardViewModel, "Copy Pages", null);
        }

        public void ShowExportPagesDialog(ExportPagesViewModel exportPagesViewModel)
        {
            ShowModal(exportPagesViewModel, "Export Pages", null);
        }

        public void ShowImportPagesDialog(ImportPagesViewModel importPagesViewModel)
        {
            ShowModal(importPagesViewModel, "Import Pages", null);
        }

        public void ShowDuplicatePageDialog(DuplicatePageViewModel duplicatePageViewModel)
        {
            ShowModal(duplicatePageViewModel, "Duplicate Page", null);
        }

        public void ShowDialog(object viewModel, ShowDialogInfo info)
        {
            // Dialogs described by the caller get no title, and their size comes from info
            // instead.
            ShowModal(viewModel, string.Empty, info);
        }

        private void ShowModal(object viewModel, string title, ShowDialogInfo info)
        {
            // By default the window is sized to its content and centred over the main window. When
            // there is no current Application, the null-conditional leaves Owner null.
            var window = new Window
            {
                Title = title,
                Content = viewModel,
                ContentTemplateSelector = new ViewModelDataTemplateSelector(),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current?.MainWindow
            };
            // A ShowDialogInfo replaces the defaults: its SizeToContent, Width and Height are
            // always applied, and the minimum size only when MinSize has a value.
            if (info != null)
            {
                window.SizeToContent = info.SizeToContent;
                window.Width = info.Size.Width;
                window.Height = info.Size.Height;
                if (info.MinSize.HasValue)
                {
                    window.MinWidth = info.MinSize.Value.Width;
                    window.MinHeight = info.MinSize.Value.Height;
                }
            }

            var dialog = viewModel as IViewModelDialog;
            // The delegate is kept in a variable so the very same one can be removed in the
            // finally block, because a fresh lambda would not match and would stay subscribed.
            Action close = () => window.Close();
            if (dialog != null)
            {
                dialog.CloseRequest += close;
            }
            // The window is pushed before ShowDialog because that call blocks until the window
            // closes, so a dialog opened from this one lands above it on the stack.
            _modalWindows.Push(window);
            try
            {
                window.ShowDialog();
            }
            finally
            {
                // This runs in finally so the stack and the subscription are cleaned up even if
                // ShowDialog throws.
                _modalWindows.Pop();
                if (dialog != null)
                {
                    dialog.CloseRequest -= close;
                }
            }
        }
    }
}
