/*
 * Backs the ribbon's "Automation" commands through a scheduler service proxy. The proxy is created
 * once and pinged before every use. A failed ping means the service is not running, and callers
 * catch this to show a message. Running a profile or adding a file to a job needs the active
 * workbook to have been saved to disk, and running a profile also closes it. Query methods turn
 * failures into empty lists, false, or a status carrying an error message, while user actions show
 * message boxes. Every message box is titled "Automation".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using CyriRen.Atlas6.AddIn.Base;
using excel = Microsoft.Office.Interop.Excel;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Contracts.Contract;

namespace CyriRen.Atlas6.AddIn.Excel
{
    public class ExcelSchedulerClient : ISchedulerRibbonAddIn
    {
// ReSharper disable InconsistentNaming
        private const string RUNNING_PROFILE_FORMAT = "Running profile \"{0}\".";
        private const string WORKBOOK_WILL_BE_CLOSED = "Workbook wil be closed.";
        private const string CANNOT_ADD_UNSAVED_WORKBOOK_FORMAT = "Cannot add unsaved workbook to {0}.";
        private const string SAVE_CHANGES_CONFIRMATION = "Save changes before continuing?";
        private const string AUTOMATION_STATUS_INITIALIZING = "Automation is still initializing.";
        private const string AUTOMATION_STATUS_CLIENT_ERROR = "Automation not initialized.";
        private const string AUTOMATION_STATUS_UNLICENSED = "Automation is unlicensed.";
        private const string MUST_SAVE_WORKBOOK = "Workbook must be saved first.";
        private const string SHOW_AUTOMATION_ERROR_FORMAT = "Error when showing client: {0}";
        private const string GET_AUTOMATION_ERROR_FORMAT = "Automation error: {0}";
        private const string ADD_FILE_TO_QUEUE_ERROR_FORMAT = "Error when adding file to {0}: {1}";
        

// ReSharper restore InconsistentNaming

        public ExcelSchedulerClient(ThisAddIn addin)
        {
            Addin = addin;
            Application = Addin.Application;
        }

        private ThisAddIn Addin { get; }

        private excel.Application Application { get; }

        /// <summary>
        /// The method is async void, so the caller cannot await it. The try blocks here are the
        /// only error handling. The outer catch covers a failed proxy creation or ping. The inner
        /// catch covers the workbook steps and the awaited refresh.
        /// </summary>
        public async void RunWithProfile(string profileName)
        {
            try
            {
                var client = GetSchedulerClient();
                if (CheckCanUseAutomation())
                {
                    try
                    {
                        var wb = Application.ActiveWorkbook;
                        var message = string.Format(RUNNING_PROFILE_FORMAT, profileName);

                        if (wb != null)
                        {
                            var cancel = false;
                            // An empty Path means the workbook has never been saved to a file, so
                            // there is nothing for the service to refresh.
                            if (string.IsNullOrEmpty(wb.Path))
                            {
                                ShowMessage(string.Format(CANNOT_ADD_UNSAVED_WORKBOOK_FORMAT, "Automation"));
                                cancel = true;
                            }
                            else if (!wb.Saved)
                            {
                                // Yes saves and continues. No continues and drops the unsaved
                                // changes. Cancel, or closing the box, aborts.
                                var result = ShowMessage(
                                    $"{message}\r\n{WORKBOOK_WILL_BE_CLOSED}\r\n{SAVE_CHANGES_CONFIRMATION}", MessageBoxButton.YesNoCancel,
                                    MessageBoxImage.Question);
                                if (result == MessageBoxResult.Yes)
                                {
                                    wb.Save();
                                }
                                else if (result != MessageBoxResult.No)
                                {
                                    cancel = true;
                                }
                            }
                            else
                            {
                                cancel = ShowMessage(
                                    $"{message}\r\n{WORKBOOK_WILL_BE_CLOSED}", MessageBoxButton.OKCancel)
                                    == MessageBoxResult.Cancel;
                            }

                            if (!cancel)
                            {
                                // FullName is read before Close, because the workbook object is
                                // not used after it closes. Close is called with false because
                                // changes were already saved or declined.
                                var fullName = wb.FullName;
                                wb.Close(false, Type.Missing, Type.Missing);
                                await client.RefreshFileAsync(fullName, profileName);
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        ShowMessage("Error: " + x.Message);
                    }
                }
            }
            catch (Exception)
            {
                ShowMessage(SCHEDULER_NOT_RUNNING);
            }
        }
        
        public void ShowScheduler()
        {
            try
            {
                var client = GetSchedulerClient();

                try
                {
                    client.Show();
                }
                catch (Exception x)
                {
                    ShowMessage(string.Format(SHOW_AUTOMATION_ERROR_FORMAT, x.Message));
                }
            }
            catch (Exception)
            {
                ShowMessage(SCHEDULER_NOT_RUNNING);
            }
        }

        /// <summary>
        /// Any failure, including a scheduler that is not running, gives an empty list.
        /// </summary>
        public List<string> GetJobTitles()
        {
            try
            {
                return GetSchedulerClient().GetJobTitles();
            }
            catch
            {
                return new List<string>();
            }
        }

        public List<string> GetProfileTitles()
        {
            try
            {
                return GetSchedulerClient().GetProfileTitles();
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// When automation cannot be used, the status message is shown to the user and false is
        /// returned.
        /// </summary>
        private bool CheckCanUseAutomation()
        {
            var status = GetStatus();
            if (status.CanUse)
            {
                return true;
            }
            ShowMessage(status.Message);
            return false;
        }

        /// <summary>
        /// Only SchedulerStatus.Licensed is usable. An unknown status throws inside the try. That,
        /// or a failed ping, becomes a non-usable status whose message holds the exception text.
        /// </summary>
        public SchedulerStatusInfo GetStatus()
        {
            var canUse = false;
            string message;
            try
            {
                var status = GetSchedulerClient().GetStatus();
                switch (status)
                {
                    case SchedulerStatus.Initializing:
                        message = AUTOMATION_STATUS_INITIALIZING;
                        break;
                    case SchedulerStatus.ClientError:
                        message = AUTOMATION_STATUS_CLIENT_ERROR;
                        break;
                    case SchedulerStatus.Unlicensed:
                        message = AUTOMATION_STATUS_UNLICENSED;
                        break;
                    case SchedulerStatus.Licensed:
                        canUse = true;
                        message = "";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception x)
            {
                canUse = false;
                message = string.Format(GET_AUTOMATION_ERROR_FORMAT, x.Message);
            }
            return new SchedulerStatusInfo(message, canUse);
        }
        
        /// <summary>
        /// Nothing happens when no workbook is active. A workbook that has never been saved gets a
        /// message and is not added.
        /// </summary>
        public void AddFileToJob(string jobTitle)
        {
            var wb = Application.ActiveWorkbook;
            if (wb != null)
            {
                if (string.IsNullOrEmpty(wb.Path))
                {
                    ShowMessage(MUST_SAVE_WORKBOOK);
                    return;
                }

                try
                {
                    var client = GetSchedulerClient();
                    try
                    {
                        if (CheckCanUseAutomation())
                        {
                            client.AddFileToJob(jobTitle, wb.FullName);
                        }
                    }
                    catch (Exception x)
                    {
                        ShowMessage(string.Format(ADD_FILE_TO_QUEUE_ERROR_FORMAT, "Automation", x.Message));
                    }
                }
                catch
                {
                    ShowMessage(SCHEDULER_NOT_RUNNING);
                }
            }
        }

        /// <summary>
        /// True only when the proxy can be obtained and answers the ping. Any exception gives
        /// false.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                try
                {
                    var client = GetSchedulerClient();
                    return client != null;
                }
                catch
                {
                    return false;
                }
            }
        }
        
        private SchedulerServiceResilientProxy ClientProxy { get; set; }

        /// <summary>
        /// The proxy and its callback are created on first use and kept. The ping runs on every
        /// call, so a scheduler that has stopped throws here.
        /// </summary>
        private SchedulerServiceResilientProxy GetSchedulerClient()
        {
            var client = ClientProxy ??(ClientProxy = new SchedulerServiceResilientProxy(GetSchedulerCallback()));
            client.Ping("ping");
            return client;
        }

        private SchedulerServiceCallback _schedulerCallback;
        private readonly string SCHEDULER_NOT_RUNNING = string.Format("{0} is not running", "Automation");

        private SchedulerServiceCallback GetSchedulerCallback() =>
            _schedulerCallback ?? (_schedulerCallback = new SchedulerServiceCallback());

        
        /// <summary>
        /// Completion notifications from the service are accepted and ignored.
        /// </summary>
        private class SchedulerServiceCallback : ISchedulerServiceCallback
        {
            public void RefreshFileCompleted(string fileName, bool hasError)
            {
            }
        }

        private static MessageBoxResult ShowMessage(string message, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Asterisk) =>
            MessageBox.Show(message, "Automation", button, image);


    }

}
