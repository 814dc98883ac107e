/*
 * The view model for an upload result summary. Four RecordCount rows for inserted, updated,
 * deleted and result are built once in the constructor, and each is passed this object as its
 * IRecordCount. They sit in a fixed observable collection for the view. Update fills the three
 * counts; the result row is shown only when SetReturnValue receives text that is not blank.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class UploadResultStatisticsViewModel : ViewModelBase, IRecordCount
    {
        private RuntimeStatus _status;

        private readonly ObservableCollection<RecordCount> _recordCounts = new ObservableCollection<RecordCount>();

        public UploadResultStatisticsViewModel()
        {
            InsertCount = new RecordCount("Inserted", this);
            UpdateCount = new RecordCount("Updated", this);
            DeletedCount = new RecordCount("Deleted", this);
            // The result row starts hidden and appears only when SetReturnValue is given a value.
            ReturnValue = new RecordCount("Result", this) { IsVisible = false };

            RecordCounts.Add(InsertCount);
            RecordCounts.Add(UpdateCount);
            RecordCounts.Add(DeletedCount);
            RecordCounts.Add(ReturnValue);
        }

        private RecordCount InsertCount { get; set; }
        private RecordCount UpdateCount { get; set; }
        private RecordCount DeletedCount { get; set; }
        public RecordCount ReturnValue { get; set; }

        /// <summary>
        /// Only the three count rows are touched here; the result row and Status keep their current
        /// values.
        /// </summary>
        public void Update(int inserted, int updated, int deleted)
        {
            InsertCount.Value = inserted;
            UpdateCount.Value = updated;
            DeletedCount.Value = deleted;
        }

        public RuntimeStatus Status
        {
            get { return _status; }
            set
            {
                Set(() => Status, ref _status, value);
            }
        }

        public ObservableCollection<RecordCount> RecordCounts
        {
            get { return _recordCounts; }
        }

        public void SetReturnValue(string returnFieldValue)
        {
            // Blank input such as "  " hides the row, but the whitespace is still stored as its
            // value.
            ReturnValue.IsVisible = !string.IsNullOrWhiteSpace(returnFieldValue);
            ReturnValue.Value = returnFieldValue;
        }
    }
}
