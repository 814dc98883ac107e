/*
 * Lists the fields of one entity for picking, in single-select mode by active item or multi-select
 * mode by check boxes. Setting EntityName sends a Messenger request whose callback rebuilds the
 * full list and its filtered copy. Filter text changes restart a 400 ms timer, so filtering runs
 * once typing pauses and the visible list is refilled on the application dispatcher. Selected
 * fields are always read from the full list, so entries hidden by the filter stay selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using static CyriRen.Atlas6.Designer.DB.MVM.Constants;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    public class FieldSelectorViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Full list of wrappers for the current entity; FieldList exposes only the filtered copy.
        /// </summary>
        readonly ObservableCollection<FieldViewModelWrapper> _fieldList = new ObservableCollection<FieldViewModelWrapper>();

        private readonly ObservableCollection<FieldViewModelWrapper> _filteredFieldList = new ObservableCollection<FieldViewModelWrapper>();

        private string _entityName;

        /// <summary>
        /// Debounce timer; each filter change disables and re-enables it, which restarts the 400 ms
        /// count.
        /// </summary>
        private Timer _timer;

        private bool _isMultiSelector;

        private FieldViewModelWrapper _activeField;

        private string _filterText;

        /// <summary>
        /// Filter last applied, used to skip refiltering when the text comes back to the same
        /// value.
        /// </summary>
        private string _lastFilterText;

        #endregion Members

        public FieldSelectorViewModel(bool isMultiSelector)
        {
            _isMultiSelector = isMultiSelector;

            SelectFieldCommand = new RelayCommand(() =>
                {
                    Messenger.Default.Send(true, MessageToken.CloseSelectFieldWindow);
                }
            ,CanExecuteSelectFieldCommand);

            ItemDoubleClickCommand = new RelayCommand(() =>
            {
                Messenger.Default.Send(true, MessageToken.CloseSelectFieldWindow);
            }
            , CanExecuteSelectFieldCommand);

            ClearFilterCommand = new RelayCommand(() =>
            {
                FilterText = null;
            });

            _timer = new Timer(400);
            _timer.Elapsed += TimerOnElapsed;
        }

        /// <summary>
        /// Call after the field list is loaded, since entries are matched by Name against the
        /// existing wrappers; names with no match are ignored.
        /// </summary>
        public void SetSelectedFields(IList<FieldViewModel> fieldList)
        {
            foreach (var fieldVm in fieldList)
            {
                var matched = _fieldList.FirstOrDefault(f => f.Name == fieldVm.Name);
                if (matched != null)
                {
                    matched.IsChecked = true;
                }
            }
        }

        private void SetFieldList(IList<FieldViewModel> fieldList)
        {
            _fieldList.Clear();
            _filteredFieldList.Clear();
            foreach (var f in fieldList)
            {
                // Wraps a new FieldViewModel for each field so the selector's state stays apart
                // from the caller's objects. Both lists are rebuilt on each call.
                var fieldVm = new FieldViewModelWrapper(new FieldViewModel(f.EntityDefViewModel,f.Field));
                _fieldList.Add(fieldVm);
                _filteredFieldList.Add(fieldVm);
            }
            // A filter still active from an earlier entity is reapplied to the new list.
            if (!string.IsNullOrEmpty(_filterText))
            {
                GetFilteredList(_filterText);
            }
        }

        #region Commands

        public RelayCommand SelectFieldCommand { get; private set; }

        public RelayCommand ItemDoubleClickCommand { get; private set; }

        public RelayCommand ClearFilterCommand { get; private set; } 

        #endregion Commands

        #region Properties

        public ObservableCollection<FieldViewModelWrapper> FieldList
        {
            get
            {
                return _filteredFieldList;
            }
        }

        public string EntityName
        {
            get
            {
                return _entityName;
            }
            set
            {
                if (_entityName != value)
                {
                    _entityName = value;

                    // The list is only filled if a recipient answers the request through the
                    // SetFieldList callback.
                    Messenger.Default.Send(
                        new NotificationMessageAction<IList<FieldViewModel>>(_entityName,SetFieldList),
                        MessageToken.FieldViewModelList);
                }
            }
        }

        /// <summary>
        /// <see cref="ActiveField" />
        /// </summary>
        public FieldViewModelWrapper ActiveField
        {
            get
            {
                return _activeField;
            }
            set
            {
                if (_activeField != value)
                {
                    _activeField = value;
                    RaisePropertyChanged(() => ActiveField);
                }
            }
        }

        public IList<FieldViewModel> SelectedFields
        {
            get
            {
                return _fieldList.Where(f => f.IsChecked == true).Select(f => f.FieldVm).ToList();
            }
        }

        public string FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                if (_filterText != value)
                {
                    // Null becomes empty and the text is lowercased and left-trimmed, matching the
                    // lowercased names and labels it is compared with.
                    _filterText = value == null ? "" : value.TrimStart().ToLower();
                    RaisePropertyChanged(() => FilterText);
                    OnFilterTextChanged();
                }
            }
        }

        public bool IsMultiSelector
        {
            get
            {
                return _isMultiSelector;
            }
            set
            {
                _isMultiSelector = value;
            }
        }

        #endregion Properties

        private bool CanExecuteSelectFieldCommand()
        {
            if (!_isMultiSelector)
            {
                return ActiveField != null;
            }
            else
            {
                // Multi-select needs at least one checked entry, counting entries hidden by the
                // filter.
                return _fieldList.Any(f => f.IsChecked);
            }
        }

        private void OnFilterTextChanged()
        {   
            _timer.Enabled = false;
            // If the text is back to the last applied filter, the timer stays off and no refilter
            // happens.
            if (_lastFilterText != _filterText)
            {
                _timer.Enabled = true;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the rebuild below has to
        /// be marshalled to the UI thread.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // Disabling first makes each pause fire one filter pass instead of repeating every 400
            // ms.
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
                if (filterText != null)
                {
                    filterText = filterText.Trim();
                }

                _lastFilterText = filterText;
                var list = _fieldList.AsEnumerable();
                if (filterText != null)
                {
                    // Matches are case-insensitive substring hits on name or label; an empty
                    // filter keeps every entry with a non-null name or label.
                    list = list.Where(f => f.Name != null && f.Name.ToLower().Contains(filterText)
                                           || f.Label != null && f.Label.ToLower().Contains(filterText)
                        );
                }

                // The query is deferred and only runs inside this UI-thread call, where the bound
                // collection is cleared and refilled.
                DbConfigEditorViewModel.ApplicationDispatcher.Invoke((Action) (() =>
                {
                    _filteredFieldList.Clear();
                    foreach (var f in list)
                    {
                        _filteredFieldList.Add(f);
                    }                    
                }));
            }
            catch (Exception ex)
            {                
                // Failures are reported through the error-message channel instead of being thrown
                // from the timer thread.
                Messenger.Default.Send(new NotificationMessage<Exception>(ex, "Error while filtered list"), MessageToken.ErrorMessage);                
            }
        }
    }

}
