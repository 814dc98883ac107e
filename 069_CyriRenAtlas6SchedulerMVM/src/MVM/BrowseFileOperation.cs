using System;
using System.IO;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    /// <summary>
    /// A pair of commands that open a file and its containing folder.
    /// </summary>
    /// <remark>
    /// This class makes it easier to define a pair of related commands. Even though we only have
    /// one command on the view model, we actually need two: "Open File" and "Show in Folder",
    /// enabled and executing slightly different actions. To help determine whether a command
    /// should be viable, the <see cref="ViewService"/> helps determine whether the target file
    /// exists. Because these commands may be invoked as a result of any number of interactions,
    /// we shouldn't blindly assume that it's safe to invoke them, since IO permissions may be
    /// lost while the application is idle.
    /// </remark>
    public class BrowseFileOperation
    {
        /// <summary>
        /// Callbacks rather than values, so the file name and its existence are read at the moment
        /// of use.
        /// </summary>
        private BrowseFileOperation(Func<string> getFileName, Func<bool> canBrowseFile, IViewService viewService, Func<bool> getIsShutdown)
        {
            GetFileName = getFileName;
            CanBrowseFile = canBrowseFile;
            ViewService = viewService;
            GetIsShutdown = getIsShutdown;
        }

        private string BrowseFolderErrorMessage { get; set; }
        private string BrowseFileErrorMessage { get; set; }
        private Func<string> GetFileName { get; }
        private Func<bool> CanBrowseFile { get; }
        private IViewService ViewService { get; }
        private Func<bool> GetIsShutdown { get; }
        
        #region Commands

        /// <summary>
        /// Opens the target file, using the user's default offline viewer, or triggering a download.
        /// </summary>
        public RelayCommand OpenFileCommand => new RelayCommand(OnOpenFile, () => CanBrowseFile());

        /// <summary>
        /// Opens the folder containing the target file with the file system UI, so that they can see it before they overwrite it.
        /// </summary>
        public RelayCommand OpenFolderCommand => new RelayCommand(() =>
        {
            try
            {
                // The FileInfo constructor throws on an invalid path. The catch below turns that
                // into an error dialog.
                FileInfo fileInfo = new FileInfo(GetFileName());
                // Directory is null for a root path, and then nothing is opened.
                if (fileInfo.Directory != null)
                {
                    ViewService.BrowseFolder(fileInfo.Directory.FullName);
                }
            }
            catch (Exception e)
            {
                ViewService.ShowError(BrowseFolderErrorMessage, e);
            }
        }, () => CanBrowseFile());

        private void OnOpenFile()
        {
            // During shutdown the open request is dropped silently instead of reporting errors.
            if (!GetIsShutdown())
            {
                try
                {
                    // CanBrowseFile is checked again because the file may have vanished since the
                    // command was enabled.
                    if (CanBrowseFile())
                    {
                        ViewService.BrowseFile(GetFileName());
                    }
                }
                catch (Exception e)
                {
                    ViewService.ShowError(BrowseFileErrorMessage, e);
                }
            }
        }

        #endregion

        #region Factories

        /// <summary>
        /// Create a browse-file operation for the source ATLAS workbook.
        /// </summary>
        /// <param name="sourceFile">The full OS path of the source file.</param>
        /// <param name="viewService">Provides access to WPF functionality through an abstract surface so that we can isolate logic away from UI.</param>
        /// <param name="getIsShutdown">Whether or not the scheduler is shutting down and we should suppress unnecessary exception handling.</param>
        /// <returns>A browse-file operation for the source file.</returns>
        public static BrowseFileOperation CreateForSourceFile(string sourceFile, IViewService viewService, Func<bool> getIsShutdown) => new BrowseFileOperation(
            getFileName: () => sourceFile,
            canBrowseFile: () => File.Exists(sourceFile), viewService, getIsShutdown)
        {
            BrowseFolderErrorMessage = "Failed to open source workbook folder ",
            BrowseFileErrorMessage = "Failed to open source workbook",
        };

        /// <summary>
        /// Create a browse-file operation for the log output file of a job, so that we can browse it in both folder and file views.
        /// </summary>
        /// <param name="log">The current log.</param>
        /// <param name="viewService">Provides access to WPF functionality through an abstract surface so that we can isolate logic away from UI.</param>
        /// <param name="getIsShutdown">Whether or not the scheduler is shutting down and we should suppress unnecessary exception handling.</param>
        /// <returns>A browse-file operation for the last output file.</returns>
        public static BrowseFileOperation CreateForOutputLog(IWorkbookViewModelLog log, IViewService viewService, Func<bool> getIsShutdown) => new BrowseFileOperation(
            getFileName: () => log.LastOutputFileName, 
            canBrowseFile: () => log.HasLastOutputFileName && File.Exists(log.LastOutputFileName),
            viewService,
            getIsShutdown)
        {
            BrowseFolderErrorMessage = $"Failed to open output folder",
            BrowseFileErrorMessage = $"Failed to open output file",
        };

        #endregion
    }
}
