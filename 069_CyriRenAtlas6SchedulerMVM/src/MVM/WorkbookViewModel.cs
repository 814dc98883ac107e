/*
 * Presents one scheduled workbook entry: its title, paused flag, run state and last log, plus
 * commands for clearing history, opening details and deleting. UpdateStatus rebuilds the last log
 * from the entry, and every change of LastLog is passed on to BrowseOperations, so
 * BrowseOperations must exist before UpdateStatus runs. The commands depend on the scheduler or
 * the host, and both may be null in design samples.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;
using System.Runtime.CompilerServices;
using System.Windows;
using System.IO;
using CyriRen.Atlas6.Scheduler.MVM.MVM.WorkbookDetails;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM
{
    public class WorkbookViewModel : ViewModelBase
    {
        public WorkbookViewModel(AtlasScheduler scheduler, IWorkbookViewModelHost host, WorkbookEntry workbookEntry)
        {

            this.Host = host;
            this.Scheduler = scheduler;
            this.WorkbookEntry = workbookEntry;

            // BrowseOperations reads OriginalFile, which needs WorkbookEntry, so the entry is
            // assigned first. Without a scheduler there is no view service, and the shutdown check
            // always answers false.
            if (scheduler != null)
            {
                this.BrowseOperations = new WorkbookBrowseOperations(this.OriginalFile, scheduler.ViewService, scheduler.GetIsShutdown);
            }
            else
            {
                this.BrowseOperations = new WorkbookBrowseOperations(this.OriginalFile, null, () => false);
            }

            // This is called after BrowseOperations is set because the LastLog setter forwards to
            // it.
            UpdateStatus();
        }

        private AtlasScheduler Scheduler { get; }

        public IWorkbookViewModelHost Host { get; set; }

        public WorkbookEntry WorkbookEntry { get; }

        public string Title
        {
            get
            {
                return Path.GetFileNameWithoutExtension(this.OriginalFile);
            }
        }


        public bool IsPaused
        {
            get
            {
                return this.WorkbookEntry.IsPaused;
            }

            set
            {
                // Writes straight to the entry and raises a notification only when the value
                // really changes.
                if (this.WorkbookEntry.IsPaused != value)
                {
                    this.WorkbookEntry.IsPaused = value;

                    RaisePropertyChanged(() => this.IsPaused);
                }
            }
        }

        
        private bool _isWorkbookRunning;
        public bool IsWorkbookRunning
        {
            get
            {
                return _isWorkbookRunning;
            }
            set
            {
                this.Set(() => this.IsWorkbookRunning, ref _isWorkbookRunning, value);
            }
        }

        
        private WorkbookRunningStatus _status;
        public WorkbookRunningStatus Status
        {
            get
            {
                return this._status;
            }
            set
            {
                this.Set(() => this.Status, ref _status, value);
            }
        }

        
        private IWorkbookViewModelLog _lastLog;
        public IWorkbookViewModelLog LastLog
        {
            get
            {
                return _lastLog;
            }
            set
            {
                // Set returns true only when the stored value changed, so BrowseOperations hears
                // about each new value once.
                var changed = this.Set(() => LastLog, ref _lastLog, value);

                if (changed)
                {
                    BrowseOperations.OnLogUpdated(value);
                }
            }
        }

        private bool _isLastRunError;
        public bool IsLastRunError
        {
            get
            {
                return this._isLastRunError;
            }
            set
            {
                this.Set(() => this.IsLastRunError, ref _isLastRunError, value);
            }
        }

        public void UpdateStatus()
        {
            var log = this.WorkbookEntry.GetLastEntry();

            // A fresh wrapper is built on every call, so the LastLog setter sees a new reference
            // and notifies even when the underlying log is the same. With no last entry, an empty
            // NullWorkbookLogViewModel is used.
            this.LastLog = log != null ? (IWorkbookViewModelLog) new WorkbookLogViewModel(this.Scheduler, this, log) : new NullWorkbookLogViewModel();
            this.IsLastRunError = this.LastLog.IsError;
        }

        public static WorkbookViewModel CreateSample(string title)
        {
            // Path.Combine gets one string that is already joined, so the path is simply c:\dir1\
            // plus the title, for example c:\dir1\Workbook 1.
            var entry = new WorkbookEntry(Path.Combine(@"c:\dir1\" + title));
            entry.Logs.Add(WorkbookLog.Create(entry));

            return new WorkbookViewModel(null, null, entry);
        }

        /// <summary>
        /// This reads through Scheduler, so a scheduler must be set before it is used.
        /// </summary>
        private IViewService ViewService
        {
            get
            {
                return this.Scheduler.ViewService;
            }
        }

        /// <summary>
        /// Always reads true; the setter ignores the value and only raises a change, so bound
        /// controls read true again.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return true;
            }
            set
            {
                this.RaisePropertyChanged(() => this.IsChecked);
            }
        }

        public void ClearHistory()
        {
            this.Scheduler.ClearWorkbookHistory(this);
        }

        public bool CanClearHistory()
        {
            return this.Scheduler.CanClearHistory(this);
        }

        /// <summary>
        /// The scheduler decides through CanClearHistory whether the command is enabled, and errors
        /// from clearing are shown rather than thrown.
        /// </summary>
        public RelayCommand ClearHistoryCommand
        {
            get
            {
                return new RelayCommand(()=>
                {
                    try
                    {
                        this.ClearHistory();
                    }
                    catch(Exception ex)
                    {
                        this.ViewService.ShowError("Failed to clear history", ex);
                    }
                }, CanClearHistory);
            }
        }

        public RelayCommand ViewDetailsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    this.OnViewWorkbookDetails(this);
                    
                });
            }
        }

        /// <summary>
        /// Opens a 400 by 500 details window for the workbook; passing its host lets the dialog
        /// step through and highlight the host's workbooks.
        /// </summary>
        private void OnViewWorkbookDetails(WorkbookViewModel workbook)
        {
            try
            {
                var param = ShowDialogParameter.CreateWindow(null);

                var vm = new WorkbookDetailsViewModel(this.Scheduler, workbook, workbook.Host, this.ViewService);
                param.SetTitle("Workbook Details").SetViewModel(vm).SetSize(400, 500);

                this.ViewService.ShowDialog(param);

            }
            catch (Exception ex)
            {
                this.ViewService.ShowError("Failed to view workbook details", ex);
            }

        }

        public RelayCommand DeleteCommand
        {
            get
            {
                // Returns null when there is no host or no delete handler, so bound controls get
                // no command; otherwise each read builds a new command that acts on this workbook
                // alone.
                if (this.Host != null && this.Host.DeleteWorkbooks != null)
                {
                    return new RelayCommand(() =>
                    {
                        this.Host.DeleteWorkbooks.OnDeleteWorkbooks(new WorkbookViewModel[] { this });
                    }, ()=>
                    {
                        return this.Host.DeleteWorkbooks.CanDeleteWorkbooks(new WorkbookViewModel[] { this });
                    });
                }

                return null;
            }
        }
        public WorkbookBrowseOperations BrowseOperations { get; set; }
        public string OriginalFile
        {
            get
            {
                return this.WorkbookEntry.OriginalFile;
            }
        }
    }
}
