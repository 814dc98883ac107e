/*
 * Declares the dialogs and windows that the desktop client's view models open through one service.
 * Most methods take a view model for the dialog to bind to. The version dialogs instead take
 * callbacks typed on the value they hand back, such as a single ProjectVersion. ShowDialog is the
 * general entry, taking any view model together with a ShowDialogInfo.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Projects;

namespace CyriRen.Atlas6.DesktopClient.MVM
{
    using CyriRen.Atlas6.Controls.MVM;
    using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog;
    using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement;

    public interface IDialogService
    {
        void ShowNewProjectDialog(IWorkspace currentWorkspace);
        string ShowFolderBrowserDialog();
        void CloseModalWindow();
        void ShowNewPageDialog(ProjectViewModel projectViewModel);
        string ShowOpenFileDialog();
        void ShowErrorMessageAndExit(string error);
        void ShowErrorMessage(string error, Exception exception = null);
        void StartDesktopClient(DesktopClientStartOptions options);
        void ShowSaveAsDialog(ProjectSaveAsViewModel saveAs);
        void ShowPublishDialog(PublishProjectViewModel publishProjectViewModel);
        void ShowRenameDialog(RenameProjectViewModel viewModel);
        void ShowNewProjectVersionDialog(Action<NewProjectVersionViewModel> applyCallback);
        void ShowRevertToVersionDialog(IEnumerable<ProjectVersion> projectVersions, Action<ProjectVersion> applyCallback);
        /// <summary>
        /// Takes two callbacks: the first receives a sequence of ProjectVersion values, the second
        /// a single ProjectVersion.
        /// </summary>
        void ShowManageVersionsDialog(IEnumerable<ProjectVersion> projectVersions,
            Action<IEnumerable<ProjectVersion>> applyCallback,
            Action<ProjectVersion> exportCallback);
        void ShowCopyPageDialog(CopyPageWizardViewModel copyPageWizardViewModel);
        void ShowExportPagesDialog(ExportPagesViewModel exportPagesViewModel);
        void ShowImportPagesDialog(ImportPagesViewModel importPagesViewModel);
        void ShowDuplicatePageDialog(DuplicatePageViewModel duplicatePageViewModel);

        void ShowDialog(object viewModel, ShowDialogInfo info);   
    }
}
