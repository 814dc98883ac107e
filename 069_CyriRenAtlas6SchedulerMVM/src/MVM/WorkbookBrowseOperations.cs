using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using System;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    /// <summary>
    /// An view model that provides a set of commands for browsing to related file resources, in either "open file" or "open folder" modes.
    /// </summary>
    public class WorkbookBrowseOperations : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// A command that opens a file and its containing folder.
        /// </summary>
        private BrowseFileOperation _lastOutput;

        #endregion

        public WorkbookBrowseOperations(string sourceFile, IViewService viewService, Func<bool> getIsShutdownCallback)
        {
            GetIsShutDownCallback = getIsShutdownCallback;
            ViewService = viewService;
            // It starts with an empty log, so the output commands depend on that log until
            // OnLogUpdated supplies a real one.
            LastOutput = BrowseFileOperation.CreateForOutputLog(new NullWorkbookLogViewModel(), ViewService, GetIsShutDownCallback);
            Source = BrowseFileOperation.CreateForSourceFile(sourceFile, ViewService, GetIsShutDownCallback);
        }

        private Func<bool> GetIsShutDownCallback { get; }

        /// <summary>
        /// Provides access to WPF functionality through an abstract surface so that we can isolate logic away from UI.
        /// </summary>
        private IViewService ViewService { get; }

        /// <summary>
        /// Whenever we update the log, we have to update the file path.
        /// </summary>
        /// <param name="log">The new log value.</param>
        public void OnLogUpdated(IWorkbookViewModelLog log)
        {
            // A new operation replaces the old one, and the property change tells bindings to pick
            // up its commands.
            LastOutput = BrowseFileOperation.CreateForOutputLog(log, ViewService, GetIsShutDownCallback);
        }

        #region Commands

        public BrowseFileOperation LastOutput
        {
            get => _lastOutput;
            set => Set(() => LastOutput, ref _lastOutput, value);
        }



        /// <summary>
        /// A command that opens a file and its containing folder.
        /// </summary>
        public BrowseFileOperation Source { get; }
        #endregion
    }
}
