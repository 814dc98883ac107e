/*
 * Presents one statement's ExecutionStatus. It copies the state and elapsed time into notifying
 * properties, builds upload statistics only when the status carries upload counts, and composes a
 * short summary text. Setting State or IsRunning both recompute the statistics' status, so the two
 * can be changed in either order.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using System;
using System.Linq;
using System.Text;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class BatchStatusViewModel : ViewModelBase
    {
        private TimeSpan _elapsedTime;

        private ExecutionState _state;

        private UploadResultStatisticsViewModel _uploadStatistics;

        private bool _isRunning;

        public BatchStatusViewModel(ExecutionStatus statusModel)
        {
            StatusModel = statusModel;
            // Without upload counts, UploadStatistics stays null and every later status update
            // skips it.
            var uploadExecutionStatus = statusModel.UploadStatus;
            if (uploadExecutionStatus != null)
            {
                UploadStatistics = new UploadResultStatisticsViewModel();
                UploadStatistics.Update(uploadExecutionStatus.InsertedRecords, uploadExecutionStatus.UpdatedRecords, uploadExecutionStatus.DeletedRecords);
            }
            else
            {
                UploadStatistics = null;
            }

            // Setting State here also runs the statistics update. IsRunning is still false at this
            // point, so a Failed or Completed state maps straight to Error or Success.
            State = StatusModel.State;
            ElapsedTime = statusModel.ElapsedTime;
        }

        public TimeSpan ElapsedTime
        {
            get { return _elapsedTime; }
            set { Set(() => ElapsedTime, ref _elapsedTime, value); }
        }

        /// <summary>
        /// True when the model holds any warning or any error. It reads the model's lists on every
        /// call.
        /// </summary>
        public bool HasMoreStatus
        {
            get { return StatusModel.WarningMessages.Any() || StatusModel.ErrorMessages.Any(); }
        }

        public ExecutionState State
        {
            get { return _state; }
            set
            {
                Set(() => State, ref _state, value);
                UpdateUploadStatisticsStatus();
            }
        }

        private void UpdateUploadStatisticsStatus()
        {
            if (UploadStatistics != null)
            {
                // Shows Running whenever the batch is running, and also when it isn't running but
                // the state is neither Failed nor Completed.
                RuntimeStatus status = RuntimeStatus.Running;
                if (!IsRunning)
                {
                    if (State == ExecutionState.Failed)
                    {
                        status = RuntimeStatus.Error;
                    }
                    else if (State == ExecutionState.Completed)
                    {
                        status = RuntimeStatus.Success;
                    }
                }
                if (StatusModel != null)
                {
                    // The success message is pushed on every update, whatever the state.
                    UploadStatistics.SetReturnValue(StatusModel.SuccessMessage);
                }
                UploadStatistics.Status = status;
            }
        }

        public ExecutionStatus StatusModel
        {
            get; set;
        }

        /// <summary>
        /// Errors take priority over the success message, and warnings are appended to either. For
        /// 2 errors and 1 warning this yields "2 errors, 1 warnings". For success "ok" with 3
        /// warnings it yields "Success (ok) with 3 warnings". With nothing to report it returns an
        /// empty string.
        /// </summary>
        public string StatusText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (StatusModel.ErrorMessages.Any())
                {
                    sb.AppendFormat("{0} errors", StatusModel.ErrorMessages.Count);
                    if (StatusModel.WarningMessages.Any())
                    {
                        sb.AppendFormat(", {0} warnings", StatusModel.WarningMessages.Count);
                    }
                }
                else if (!string.IsNullOrEmpty(StatusModel.SuccessMessage))
                {
                    sb.AppendFormat("Success ({0})", StatusModel.SuccessMessage);
                    if (StatusModel.WarningMessages.Any())
                    {
                        sb.AppendFormat(" with {0} warnings", StatusModel.WarningMessages.Count);
                    }
                }
                else if (StatusModel.WarningMessages.Any())
                {
                    sb.AppendFormat("{0} warnings", StatusModel.WarningMessages.Count);
                }
                return sb.ToString();
            }
        }

        public UploadResultStatisticsViewModel UploadStatistics
        {
            get { return _uploadStatistics; }
            set { Set(() => UploadStatistics, ref _uploadStatistics, value); }
        }

        /// <summary>
        /// Changing this recomputes the statistics status, because the same state maps to Running
        /// while this is true.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                Set(() => IsRunning, ref _isRunning, value);
                UpdateUploadStatisticsStatus();
            }
        }
    }
}
