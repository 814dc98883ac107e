/*
 * Runs an upload through the controller and presents the outcome: status, record totals, return
 * value, and error and warning messages. RunUpload marks the status Running and yields briefly. It
 * then calls the controller synchronously, totals the counts over all logs and refills the message
 * collections in place. AllMessages wraps those same two collections so one list can bind to both.
 * PreviewErrorCommand opens an error-log dialog through the callback, using the query and result
 * that the last RunUpload stored.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads.Logs;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Result
{
    public class UploadResultViewModel : ViewModelBase
    {
        private string _title;
        /// <summary>
        /// These collections are never replaced, only cleared and refilled, because the
        /// CollectionContainers in AllMessages keep references to these exact instances.
        /// </summary>
        readonly ObservableCollection<LogItemMessage> _errorMessages = new ObservableCollection<LogItemMessage>();
        readonly ObservableCollection<LogItemMessage> _warningMessages = new ObservableCollection<LogItemMessage>();

        public UploadResultViewModel(IAtlasController atlas, IUploadResultCallback callback)
        {
            Atlas = atlas;
            Callback = callback;
            UploadResultStatistics = new UploadResultStatisticsViewModel();
            AllMessages = new CompositeCollection();
            // Errors come before warnings in the combined list.
            AllMessages.Add(new CollectionContainer { Collection = ErrorMessages });
            AllMessages.Add(new CollectionContainer { Collection = WarningMessages });

        }
        public IAtlasController Atlas { get; set; }
        public IUploadResultCallback Callback { get; set; }
        public CompositeCollection AllMessages { get; set; }

        UploadQuery UploadQuery { get; set; }

        ResolveUploadResult UploadResult { get; set; }
        /// <summary>
        /// async void, so callers cannot await it or see its exceptions; everything inside is
        /// caught and reported through Atlas.ShowErrorMessage.
        /// </summary>
        public async void RunUpload(UploadQuery uploadQuery)
        {
            try
            {
                UploadQuery = uploadQuery;
                Title = uploadQuery.Title;
                UploadResultStatistics.Status = RuntimeStatus.Running;
                // Returns control to the caller for 100 ms before the blocking upload call below,
                // so the Running status can be rendered first.
                await Task.Delay(100);

                var upload = Atlas.RunUploadQuery(uploadQuery);
                UploadResult = upload;
                var runtimeStatus = upload.HasErrors ? RuntimeStatus.Error : RuntimeStatus.Success;
                UploadResultStatistics.Status = runtimeStatus;
                string returnValue = upload.GetReturnFieldValue();
                // Each total sums every log's counts; e.g. two logs with 3 and 2 inserted records
                // give totalAdded 5.
                int totalAdded = upload.Logs.Sum(l => l.InsertedRecords);
                int totalUpdated = upload.Logs.Sum(l => l.UpdatedRecords);
                int totalDeleted = upload.Logs.Sum(l => l.DeletedRecords);
                UploadResultStatistics.Update(totalAdded, totalUpdated, totalDeleted);
                UploadResultStatistics.SetReturnValue(returnValue);

                // Flattens every message list in every log's ErrorMessages dictionary, in log
                // order; the query is lazy and is only enumerated by AddRange after the Clear.
                var errors = upload.Logs.SelectMany(log => log.ErrorMessages.Values.SelectMany(v => v)).Select(s => GetMessage(LogMessageType.Error, s));
                var warnings = upload.Logs.SelectMany(log => log.WarningMessages.Values.SelectMany(v => v)).Select(s => GetMessage(LogMessageType.Warning, s));


                ErrorMessages.Clear();
                ErrorMessages.AddRange(errors);


                WarningMessages.Clear();
                WarningMessages.AddRange(warnings);
                // HasWarningsAndErrors is computed, so it is raised here by hand once both
                // collections are refilled.
                RaisePropertyChanged(() => HasWarningsAndErrors);

            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Upload failed", e);
            }
        }
        /// <summary>
        /// Passing 0 lines leaves Lines empty, so each message shows only its first line as Header.
        /// </summary>
        private static LogItemMessage GetMessage(LogMessageType type, string s)
        {
            return new LogItemMessage(type, s, 0);
        }
        public ObservableCollection<LogItemMessage> ErrorMessages => _errorMessages;
        public ObservableCollection<LogItemMessage> WarningMessages => _warningMessages;

        /// <summary>
        /// True only when both collections are non-empty; errors alone or warnings alone give
        /// false.
        /// </summary>
        public bool HasWarningsAndErrors => ErrorMessages.Any() && WarningMessages.Any();
        public static UploadResultViewModel SampleSuccess
        {
            get
            {
                try
                {
                    UploadResultViewModel colorizer = CreateSample();
                    colorizer.UploadResultStatistics.SetReturnValue("JN_001");
                    colorizer.UploadResultStatistics.Status = RuntimeStatus.Success;
                    return colorizer;

                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }

            }
        }
        public static UploadResultViewModel SampleError
        {
            get
            {
                try
                {
                    UploadResultViewModel colorizer = CreateSample();
                    colorizer.UploadResultStatistics.Status = RuntimeStatus.Error;
                    colorizer.ErrorMessages.Add(GetMessage(LogMessageType.Error, "Error 1"));
                    colorizer.ErrorMessages.Add(GetMessage(LogMessageType.Error, "Error 2"));
                    colorizer.ErrorMessages.Add(GetMessage(LogMessageType.Error, "Error 3"));
                    colorizer.WarningMessages.Add(GetMessage(LogMessageType.Warning, "Warning 1"));
                    colorizer.WarningMessages.Add(GetMessage(LogMessageType.Warning, "Warning 2"));

                    return colorizer;

                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }

            }
        }
        public static UploadResultViewModel SampleRunning
        {
            get
            {
                try
                {
                    UploadResultViewModel colorizer = CreateSample();
                    colorizer.UploadResultStatistics.Status = RuntimeStatus.Running;
                    return colorizer;

                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }

            }
        }
        /// <summary>
        /// Shared base for the design-time samples: no controller or callback, a no-op BackCommand,
        /// and fixed totals of 3, 2 and 11 in the order RunUpload passes added, updated and
        /// deleted.
        /// </summary>
        private static UploadResultViewModel CreateSample()
        {
            UploadResultViewModel vm = new UploadResultViewModel(null, null)
            {
                Title = "Update AX Credit Limits",
            };
            vm.BackCommand = new RelayCommand(() =>
            {
            });
            vm.UploadResultStatistics.Update(3, 2, 11);
            return vm;
        }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }
        public UploadResultStatisticsViewModel UploadResultStatistics { get; set; }
        public RelayCommand BackCommand { get; set; }
        /// <summary>
        /// A new command is created on each read.
        /// </summary>
        public RelayCommand PreviewErrorCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        UploadErrorLogViewModel vm = new UploadErrorLogViewModel();
                        // Uses the query and result from the most recent RunUpload; before any
                        // run, both are still null.
                        vm.Initialize(Atlas, UploadQuery, UploadResult);
                        ShowDialogParameter sd = ShowDialogParameter.CreateWindow(vm).
                            SetTitle("Upload errors").DockBesidePane(false).
                            SetSize(600, 440);
                        Callback.ShowPopup(sd);

                    }
                    catch (Exception e)
                    {

                        Atlas.ShowErrorMessage("Unexpected error when trying to preview upload error", e);
                    }
                });
            }
        }
    }
}
