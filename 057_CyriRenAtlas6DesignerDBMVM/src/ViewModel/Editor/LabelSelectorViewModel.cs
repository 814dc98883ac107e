/*
 * Backs a dialog for choosing a label, with a search box and a way to add new labels. The
 * constructor requests the full label list over the messenger and keeps it in _labelsList, while
 * the view binds to a second collection that holds only the matching labels. Each change to
 * FilterText restarts a 400 ms timer, and when the timer fires, GetFilteredList rebuilds the
 * visible collection on the UI dispatcher. A new label comes back through a messenger callback; it
 * is appended and the whole list is saved to the labels file before the view is refiltered.
 */
using CyriRen.Atlas6.Designer.DB.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Timer = System.Timers.Timer;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    public class LabelSelectorViewModel : ViewModelBase
    {
        /// <summary>
        /// The debounce timer for the filter. It is stopped on every elapse, so it acts as one-shot
        /// and runs again only after FilterText changes.
        /// </summary>
        private Timer _timer;

        private readonly string _labelsFileLocation;
        private readonly ObservableCollection<Label> _labelsList = new ObservableCollection<Label>();

        private Label _activeLabel;
        private string _filterText;
        /// <summary>
        /// Holds the trimmed text of the last filter actually applied, so an unchanged text skips a
        /// rebuild.
        /// </summary>
        private string _lastFilterText;
        private ObservableCollection<Label> _filteredLabelsList = new ObservableCollection<Label>();

        public LabelSelectorViewModel(string labelsFileLocation)
        {
            _labelsFileLocation = labelsFileLocation;

            SelectLabelCommand = new RelayCommand(() => Messenger.Default.Send(true, Constants.MessageToken.DIALOG_CLOSE), () => ActiveLabel != null);
            ItemDoubleClickCommand = new RelayCommand(() => Messenger.Default.Send(true, Constants.MessageToken.DIALOG_CLOSE), () => ActiveLabel != null);

            AddNewLabelCommand = new RelayCommand(OnAddNewLabelCmd);
            ClearFilterCommand = new RelayCommand(() => FilterText = null);

            // Loaded labels go into both collections, so the visible list starts unfiltered.
            Messenger.Default.Send(new NotificationMessageAction<IList<Label>>(string.Empty, labelsList =>
            {
                foreach (var label in labelsList)
                {
                    _labelsList.Add(label);
                    _filteredLabelsList.Add(label);
                }
            }), Constants.MessageToken.QueryLabelsList);

            _timer = new Timer(400);
            _timer.Elapsed += TimerOnElapsed;
        }

        private void OnAddNewLabelCmd()
        {
            var msgAction = new AtlasNotificationMessageAction<IEnumerable<Label>, Label>(_labelsList, null, OnCreateNewLabel);
            Messenger.Default.Send(msgAction, Constants.MessageToken.DBCONFIG_REQ_NEW_LABEL);
        }

        private void OnCreateNewLabel(Label newLabel)
        {
            // The label is appended before saving because SaveLabels writes the whole list. If the
            // save throws, the label is removed again and the error is shown. GetFilteredList
            // catches its own errors, so a failed refilter does not undo the add.
            _labelsList.Add(newLabel);
            try
            {
                DataAccess.SaveLabels(_labelsList, _labelsFileLocation);
                GetFilteredList(_filterText);
            }
            catch (Exception e)
            {
                _labelsList.Remove(newLabel);
                WpfMessageBoxHelper.Show(e.Message, null, MessageBoxButtonEnum.OK, MessageBoxImageEnum.Error, null, false);
            }
        }


        public ObservableCollection<Label> LabelsList => _filteredLabelsList;

        public Label ActiveLabel
        {
            get { return _activeLabel; }
            set
            {
                if (_activeLabel != value)
                {
                    _activeLabel = value;
                    RaisePropertyChanged(() => ActiveLabel);
                }
            }
        }

        public string FilterText
        {
            get { return _filterText; }
            set
            {
                if (_filterText != value)
                {
                    // Null becomes an empty string, leading spaces are dropped and the text is
                    // lowercased. For example, "  Foo" is stored as "foo".
                    _filterText = value == null ? "" : value.TrimStart().ToLower();
                    RaisePropertyChanged(() => FilterText);
                    OnFilterTextChanged();
                }
            }
        }

        private void OnFilterTextChanged()
        {
            // Debounced filter
            _timer.Enabled = false;
            // Turning the timer off and then on again restarts its 400 ms interval, so the filter
            // runs only once typing pauses that long.
            var filterText = _filterText;
            if (_lastFilterText != filterText)
            {
                // Only start the timer if the text is different
                _timer.Enabled = true;
            }
        }

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
            // GetFilteredList updates the collection through the dispatcher.
            _timer.Enabled = false;
            if (_lastFilterText == _filterText)
            {
                return;
            }
            GetFilteredList(_filterText);
        }

        private void GetFilteredList(string filterText)
        {
            try
            {
                // Here both ends are trimmed, while FilterText trims only the start. An empty
                // filter still matches any label with a non-null LabelId or LabelValue, since
                // Contains("") is true. For example, "ab" matches LabelId "TabName" because the
                // LabelId is lowercased before the compare.
                filterText = filterText?.Trim();
                _lastFilterText = filterText;
                var query = _labelsList.AsEnumerable();
                if (filterText != null)
                {
                    query =
                        query.Where(l =>
                            l.LabelId != null && l.LabelId.ToLower().Contains(filterText) ||
                            l.LabelValue != null && l.LabelValue.ToLower().Contains(filterText));
                }
                // The query is deferred, so it is evaluated inside this UI-thread callback. An
                // exception thrown there reaches the catch below.
                DbConfigEditorViewModel.ApplicationDispatcher.Invoke(() =>
                {
                    _filteredLabelsList.Clear(); foreach (var greenLabel in query)
                    {
                        _filteredLabelsList.Add(greenLabel);
                    }
                });
            }
            catch (Exception e)
            {
                Messenger.Default.Send(new NotificationMessage<Exception>(e, "Error while filtering list"), Constants.MessageToken.COMMON_EXCEPTION_OCCURRED);
            }
        }

        public RelayCommand SelectLabelCommand { get; private set; }
        public RelayCommand ItemDoubleClickCommand { get; private set; }

        public RelayCommand AddNewLabelCommand { get; private set; }
        public RelayCommand ClearFilterCommand { get; private set; }
    }
}
