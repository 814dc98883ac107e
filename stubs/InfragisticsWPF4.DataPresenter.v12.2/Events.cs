// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): the data presenter's
// event arguments (record activated, record initialized, cell and record edits, selection
// changes, field moves).
using System.Collections.Generic;
using System.Windows;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class RecordActivatedEventArgs : RoutedEventArgs
    {
        public Record Record { get; set; }
    }

    public class InitializeRecordEventArgs : RoutedEventArgs
    {
        public Record Record { get; set; }
    }

    public class CellUpdatedEventArgs : RoutedEventArgs
    {
        public DataRecord Record { get; set; }
    }

    public class CellUpdatingEventArgs : RoutedEventArgs
    {
        public DataRecord Record { get; set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// This stub carries no cell, editor or accepted-changes flag, whereas Infragistics'
    /// edit-mode-ended arguments report which cell left edit mode and whether its changes were
    /// kept.
    /// </summary>
    public class EditModeEndedEventArgs : RoutedEventArgs
    {
    }

    public class EditModeEndingEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }

    public class RecordAddedEventArgs : RoutedEventArgs
    {
        public Record Record { get; set; }
    }

    public class RecordUpdatingEventArgs : RoutedEventArgs
    {
        public DataRecord Record { get; set; }

        public bool Cancel { get; set; }

        /// <summary>
        /// What becomes of the edit: kept, or cancelled with or without its changes.
        /// </summary>
        public RecordUpdatingAction Action { get; set; }
    }

    public enum RecordUpdatingAction
    {
        AcceptChanges,
        CancelUpdateDiscardChanges,
        CancelUpdateRetainChanges
    }

    public class RecordsDeletingEventArgs : RoutedEventArgs
    {
        private readonly List<DataRecord> _records = new List<DataRecord>();

        public IList<DataRecord> Records { get { return _records; } }

        public bool Cancel { get; set; }

        public bool DisplayPromptMessage { get; set; }
    }

    public class RecordsInViewChangedEventArgs : RoutedEventArgs
    {
    }

    public class FieldPositionChangedEventArgs : RoutedEventArgs
    {
    }

    public class SelectedItemsChangedEventArgs : RoutedEventArgs
    {
    }

    public class SelectedItemsChangingEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }
}
