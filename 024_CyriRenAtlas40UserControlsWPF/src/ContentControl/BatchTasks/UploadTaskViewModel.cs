/*
 * Wraps an UploadTask in the batch-task view model base, exposes the task's split column for
 * binding, and raises change notifications so dependent UI refreshes.
 */
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.BatchTasks
{
    public class UploadTaskViewModel : BatchTaskDesigner.TaskViewModel
    {
        internal UploadTaskViewModel(UploadTask task, BatchTaskDesigner.IBatchTaskModelSelection taskSelection)
            : base(task, taskSelection)
        { }

        internal UploadTaskViewModel(UploadTask task)
            : base(task)
        { }

        internal UploadTaskViewModel(UploadTask task, bool defaultIsExpanded, BatchTaskDesigner.IBatchTaskModelSelection taskSelection)
            : base(task, defaultIsExpanded, taskSelection)
        { }

        public UploadTask UploadTask
        {
            get
            {
                return (UploadTask)Task;
            }
        }

        public bool IsSplitByColumn
        {
            get
            {
                // Derived from SplitByColumn: null or empty means no split, so this property has
                // no setter of its own.
                return !string.IsNullOrEmpty(SplitByColumn);
            }
        }

        public string SplitByColumn
        {
            get { return UploadTask.SplitByColumn; }
            set
            {
                UploadTask.SplitByColumn = value;
                // Both names are raised because IsSplitByColumn is computed from this value and
                // never raises a notification itself.
                NotifyPropertyChanged("IsSplitByColumn");
                NotifyPropertyChanged("SplitByColumn");
            }
        }
    }
}
