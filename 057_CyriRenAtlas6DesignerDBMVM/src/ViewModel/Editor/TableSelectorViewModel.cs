/*
 * Lists entity definitions so the user can pick a table, and filters them by name or label as the
 * user types. At construction it asks, through a ModelUpdated message, for the current entities
 * and copies them into both the full and the filtered list. Filter edits are debounced by a 400 ms
 * timer. The timer fires on a worker thread, which rebuilds the filtered list through the
 * application dispatcher. Select and double-click both send the close message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Designer.DB.MVM.Utils;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    public class TableSelectorViewModel : ViewModelBase
    {
        public TableSelectorViewModel()
        {
            // Both commands can run only when an entity is active.
            SelectTableCommand = new RelayCommand(() => Messenger.Default.Send<bool>(true, Constants.MessageToken.CloseTableSelector),
                () => (ActiveEntity != null));

            ItemDoubleClickCommand = new RelayCommand(() => Messenger.Default.Send<bool>(true, Constants.MessageToken.CloseTableSelector),
                () => (ActiveEntity != null));

            ClearFilterCommand = new RelayCommand(() => FilterText = null);

            // Whoever handles this message invokes the callback with the entity list.
            Messenger.Default.Send(new NotificationMessageAction<IList<EntityDefinitionViewModel>>(string.Empty,
                entityDefinitionViewModelList =>
                {
                    foreach (EntityDefinitionViewModel entityDefinitionViewModel in entityDefinitionViewModelList)
                    {
                        _entityDefList.Add(entityDefinitionViewModel);
                        _filteredEntityDefList.Add(entityDefinitionViewModel);
                    }
                }), Constants.MessageToken.ModelUpdated);

            // The timer starts disabled; it is enabled only when the filter text changes.
            _timer = new System.Timers.Timer(400);
            _timer.Elapsed += TimerOnElapsed;
        }

        private void OnFilterTextChanged()
        {
            // Turning the timer off and on restarts the 400 ms countdown. With keystrokes 100 ms
            // apart, the filter runs once, 400 ms after the last key.
            _timer.Enabled = false;

            string current = _filterText;

            if (_lastFilterText != current)
            {
                _timer.Enabled = true;
            }
        }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            _timer.Enabled = false;

            // Skips work when the text already matches the last filter that was applied.
            if (_lastFilterText == _filterText) return;

            GetFilteredList(_filterText);
        }

        private void GetFilteredList(string filterText)
        {
            try
            {
                if (filterText != null) filterText = filterText.Trim();

                // The fully trimmed text is stored. With "abc " typed after "abc" has been
                // applied, "abc " still differs from "abc", so the same filter runs again.
                _lastFilterText = filterText;

                var result = _entityDefList.AsEnumerable();

                // A null filter shows every entity. The "" set by ClearFilterCommand matches any
                // non-null name or label, but drops entities that have neither.
                if (filterText != null)
                {
                    result = result.Where(u => (u.Name != null && u.Name.ToLower().Contains(filterText)) ||
                                               (u.Label != null && u.Label.LabelValue != null &&
                                                u.Label.LabelValue.ToLower().Contains(filterText)));
                }

                // The query is lazy, so it is enumerated inside this UI-thread call. The filtered
                // list is bound there, so it must be changed there.
                DbConfigEditorViewModel.ApplicationDispatcher.Invoke(() =>
                {
                    _filteredEntityDefList.Clear();
                    foreach (EntityDefinitionViewModel viewModel in result)
                    {
                        _filteredEntityDefList.Add(viewModel);
                    }
                });

            }
            catch (Exception e)
            {
                // Errors are reported on the designer's error channel rather than thrown from the
                // timer thread.
                Messenger.Default.Send(
                    new NotificationMessage<Exception>(e, "Error while filtered list"),
                    Constants.MessageToken.DesignerWriteError);
            }
        }

        public ObservableCollection<EntityDefinitionViewModel> FilteredEntityDefList
        {
            get { return _filteredEntityDefList; }
        }

        public ObservableCollection<EntityDefinitionViewModel> EntityDefList
        {
            get { return _entityDefList; }
        }

        public EntityDefinitionViewModel ActiveEntity
        {
            set
            {
                if (_activeEntity != value)
                {
                    _activeEntity = value;

                    RaisePropertyChanged(() => ActiveEntity);
                }
            }

            get { return _activeEntity; }
        }

        public string FilterText
        {
            get { return _filterText; }

            set
            {
                if (_filterText == value) return;
                // Stored without leading spaces and in lower case, to match the ToLower
                // comparisons in GetFilteredList. Null becomes "".
                _filterText = value == null ? "" : value.TrimStart().ToLower();
                RaisePropertyChanged(() => FilterText);
                OnFilterTextChanged();
            }
        }

        public RelayCommand SelectTableCommand { get; set; }

        public RelayCommand ItemDoubleClickCommand { get; private set; }

        public RelayCommand ClearFilterCommand { get; private set; }

        private System.Timers.Timer _timer;
        private EntityDefinitionViewModel _activeEntity;
        private string _filterText;
        private string _lastFilterText;
        private readonly ObservableCollection<EntityDefinitionViewModel> _entityDefList = new ObservableCollection<EntityDefinitionViewModel>();
        private readonly ObservableCollection<EntityDefinitionViewModel> _filteredEntityDefList = new ObservableCollection<EntityDefinitionViewModel>();
    }
}
