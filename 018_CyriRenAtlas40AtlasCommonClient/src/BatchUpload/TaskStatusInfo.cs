/*
 * Tracks one task's status, message and start and end times, raising TaskStatusChanged whenever
 * the status is assigned and when the end time is logged; Reset returns everything to Ready with
 * cleared times.
 */
using System;

namespace CyriRen.Atlas40.AtlasCommonClient.BatchUpload
{
    [Serializable]
    public class TaskStatusInfo
    {
        public TaskStatusInfo()
        {
            TaskStatus = TaskStatus.Ready;
        }

        private string _statusMessage;
        private TaskStatus _taskStatus;
        /// <summary>
        /// Excluded from binary serialization, so subscribers are not stored; after deserialization
        /// the field is null and the check in InvokeTaskStatusChanged handles it.
        /// </summary>
        [NonSerialized]
        private EventHandler _statusChanged;

        public TaskStatus TaskStatus
        {
            get { return _taskStatus; }
            set 
            { 
                _taskStatus = value;
                // Raised on every assignment, even when the value is unchanged.
                InvokeTaskStatusChanged();
            }
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public string StatusMessage
        {
            get { return _statusMessage ?? string.Empty; }
            set { _statusMessage = value; }
        }

        public virtual void Reset()
        {
            TaskStatus = TaskStatus.Ready;
            _statusMessage = string.Empty;
            StartTime = new DateTime();
            EndTime = new DateTime();
            // Handlers see two notifications here, one from the TaskStatus setter and one from
            // this call.
            InvokeTaskStatusChanged();
        }
        public void LogTaskStart()
        {
            // Does not raise the event; only LogTaskEnd does.
            StartTime = DateTime.Now;
        }
        public void LogTaskEnd()
        {
            EndTime = DateTime.Now;
            InvokeTaskStatusChanged();
        }
        public TimeSpan TaskTime
        {
            get
            {
                // Meaningful only after both LogTaskStart and LogTaskEnd; after Reset both times
                // are default values and the span is zero.
                return EndTime - StartTime;
            }
        }

        public event EventHandler TaskStatusChanged
        {
            add { _statusChanged += value; }
            remove { _statusChanged -= value; }
        }
        private void InvokeTaskStatusChanged()
        {
            var handler = _statusChanged;
            if (handler != null) handler(this, new EventArgs());
        }

    }
}
