/*
 * Backs a workbook details dialog that shows one workbook's run history and lets the user step to
 * the neighbouring workbook in the host's list. Load is the central step: it sets Workbook,
 * rebuilds Logs from the entry's logs newest first, picks LastLog, and selects and scrolls to the
 * workbook in the host. Each history row is a WorkbookDetailsLogViewModel that pairs a log with
 * file operations built from the parent's scheduler. The next, previous and clear-history commands
 * all finish by calling Load again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using Microsoft.Win32;
using System.IO;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.WorkbookDetails
{
    public class WorkbookDetailsLogViewModel
    {
        public WorkbookDetailsLogViewModel(WorkbookDetailsViewModel parent, IWorkbookViewModelLog log)
        {
            // Both arguments are required, and the constructor throws when either one is null.
            if (parent == null || log == null)
                throw new NullReferenceException("Parent and log cannot be null");

            this.Parent = parent;
            this.Log = log;
            // This reads parent.Scheduler, so the parent must already have a scheduler when a row
            // is built.
            this.LogOperations = BrowseFileOperation.CreateForOutputLog(log, parent.Scheduler.ViewService, parent.Scheduler.GetIsShutdown);

        }

        public WorkbookDetailsViewModel Parent { get; }
        public IWorkbookViewModelLog Log { get; }

        public BrowseFileOperation LogOperations { get; }

        /// <summary>
        /// Builds the row for a workbook with no history: every text field shows the no-history
        /// constant and no error is flagged.
        /// </summary>
        public static WorkbookDetailsLogViewModel CreateEmptyLog(WorkbookDetailsViewModel parent)
        {
            NullWorkbookLogViewModel log = new NullWorkbookLogViewModel();
            log.LastOutputFileName = Constants.WORKBOOK_LOG_NO_HISTORY;
            log.LastOutputFileTitle = Constants.WORKBOOK_LOG_NO_HISTORY;
            log.LastUpdatedText = Constants.WORKBOOK_LOG_NO_HISTORY;
            log.DurationText = Constants.WORKBOOK_LOG_NO_HISTORY;
            log.IsError = false;

            return new WorkbookDetailsLogViewModel(parent, log);
        }
    }
    public class WorkbookDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Only Load fills this, and it clears it first, so the rows always belong to the current
        /// Workbook.
        /// </summary>
        public ObservableCollection<WorkbookDetailsLogViewModel> Logs { get; set; } = new ObservableCollection2<WorkbookDetailsLogViewModel>();

        public WorkbookDetailsViewModel(AtlasScheduler scheduler, WorkbookViewModel workbook, IWorkbookViewModelHost host, IViewService viewService)
        {
            this.Host = host;
            this.Scheduler = scheduler;
            this.ViewService = viewService;

            // Without a host, Workbooks stays empty, so NextCommand and PreviousCommand can never
            // execute. ToList takes a copy, so navigation uses the host's list as it was at
            // construction.
            if (this.Host != null)
            {
                this.Workbooks = this.Host.GetWorkbooks().ToList();
            }

            this.Load(workbook);
        }

        public AtlasScheduler Scheduler { get; }

        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The can-execute check requires the current workbook to be in the list
                        // and not last, so this index stays in range. For example, with the list
                        // [A, B, C] and B current, the index is 2 and C is loaded. Any failure is
                        // reported through the view service instead of being thrown.
                        var newValue = this.Workbooks[this.Workbooks.IndexOf(this.Workbook) + 1];
                        this.Load(newValue);
                    }
                    catch(Exception ex)
                    {
                        this.ViewService.ShowError("Failed to navigate to next workbook", ex);
                    }

                }, () =>
                {
                    // LastOrDefault gives null on an empty list, but Contains has already returned
                    // false in that case.
                    return this.Workbooks.Contains(this.Workbook) &&
                        this.Workbooks.LastOrDefault() != this.Workbook;
                });
            }
        }

        public RelayCommand PreviousCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // This mirrors NextCommand: with B current in [A, B, C], the index is 0
                        // and A is loaded.
                        var newValue = this.Workbooks[this.Workbooks.IndexOf(this.Workbook) - 1];
                        this.Load(newValue);
                    }
                    catch(Exception ex)
                    {
                        this.ViewService.ShowError("Failed to navigate to previous workbook", ex);
                    }
                }, () =>
                {
                    return this.Workbooks.Contains(this.Workbook) &&
                        this.Workbooks.FirstOrDefault() != this.Workbook;
                });
            }
        }

        private void HighlightWorkbook(WorkbookViewModel workbook)
        {
            // Replaces the host's selection with just this workbook and asks the host to scroll to
            // it; nothing happens without a host or a selection list.
            if (this.Host !=null && this.Host.SelectedWorkbooks != null)
            {
                this.Host.SelectedWorkbooks.Clear();
                this.Host.SelectedWorkbooks.Add(workbook);

                this.Host.ScrollToWorkbook = workbook;
            }
        }


        private IViewService ViewService { get; }
        private void Load(WorkbookViewModel workbook)
        {
            this.Workbook = workbook;
            // OriginalFileTitle is computed from Workbook, and the Workbook setter announces only
            // Workbook itself, so bindings must be told about the title separately.
            this.RaisePropertyChanged(() => this.OriginalFileTitle);

            this.Logs.Clear();

            // Null logs are skipped. Each remaining log is wrapped twice, first as a
            // WorkbookLogViewModel for display text and then as a row with file operations, and
            // the rows are ordered by latest EndTime first.
            var items = workbook.WorkbookEntry.Logs.Where((log) => log != null).Select((log) => new WorkbookDetailsLogViewModel(this, new WorkbookLogViewModel(this.Scheduler, this.Workbook, log)))
                .OrderByDescending((log) => log.Log.EndTime);
            this.Logs.AddRange(items);
            // After the Clear above, Logs holds only the current rows, so this picks the log that
            // ended last; with no rows it falls back to the no-history row and is never null.
            this.LastLog = this.Logs.OrderByDescending((log) => log.Log.EndTime).FirstOrDefault()??
                WorkbookDetailsLogViewModel.CreateEmptyLog(this);
            // This runs last so that the host highlights the workbook whose details are now
            // loaded.
            this.HighlightWorkbook(this.Workbook);
        }

        private WorkbookDetailsLogViewModel _lastLog;
        public WorkbookDetailsLogViewModel LastLog
        {
            get
            {
                return _lastLog;
            }
            set
            {
                this.Set(() => LastLog, ref _lastLog,value);
            }
        }

        private IWorkbookViewModelHost Host { get; set; }

        private WorkbookViewModel _workbook;
        public WorkbookViewModel Workbook
        {
            get
            {
                return _workbook;
            }
            set
            {
                this.Set(() => Workbook, ref _workbook, value);
            }
        }

        private IList<WorkbookViewModel> Workbooks { get; set; } = new List<WorkbookViewModel>();

        /// <summary>
        /// Design-time constructor: Workbooks holds only this workbook, so both navigation commands
        /// stay disabled, and Host, Scheduler and ViewService stay null.
        /// </summary>
        private WorkbookDetailsViewModel(WorkbookViewModel workbook)
        {
            this.Workbooks = new List<WorkbookViewModel>(new WorkbookViewModel[] { workbook });
            this.Load(workbook);
        }

        public static WorkbookDetailsViewModel Sample
        {
            get
            {
                try
                {

                    var workbook = WorkbookViewModel.CreateSample("Workbook 1");
                    workbook.LastLog = WorkbookLogViewModel.CreateSample(10, workbook);

                    // Builds six logs that start 1 to 6 days ago. With index i running from 0 to
                    // 5, EndTime is i × 5 minutes after the start, the output name is
                    // Output{i}.xlsx, and the logs with i = 0, 2 and 4 are errors.
                    var logs = Enumerable.Range(1, 6).Select((v) => DateTime.Now.Subtract(TimeSpan.FromDays(v))).
                        Select((date, i) => new WorkbookLog("Workbook.xlsx")
                        {
                            StartTime = date,
                            EndTime = date.AddMinutes(i * 5),
                            OutputFileName = $"Output{i}.xlsx",
                            IsError = i % 2 == 0
                        });

                    workbook.WorkbookEntry.Logs.AddRange(logs);

                    return new WorkbookDetailsViewModel(workbook);
                }
                catch(Exception ex)
                {
                    // Rethrows with the full text of the original exception, including its stack
                    // trace, as the message.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public static WorkbookDetailsViewModel SampleNoLogs
        {
            get
            {
                try
                {

                    var workbook = WorkbookViewModel.CreateSample("Workbook 1");
                    workbook.LastLog = WorkbookLogViewModel.CreateSample(10, workbook);

                    return new WorkbookDetailsViewModel(workbook);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public RelayCommand ClearHistoryCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The scheduler does the clearing; Load then rebuilds Logs and LastLog
                        // from whatever the entry holds afterwards.
                        this.Workbook.ClearHistory();

                        this.Logs.Clear();

                        this.Load(this.Workbook);
                    }
                    catch(Exception ex)
                    {
                        this.ViewService.ShowError("Failed to clear workbook's history", ex);
                    }
                });
            }
        }

        public string OriginalFileTitle
        {
            get
            {
                // Gives the file name without folder or extension; for example, c:\dir1\Book.xlsx
                // gives Book.
                return Path.GetFileNameWithoutExtension(this.Workbook.OriginalFile);
            }
        }
    }
}
