/*
 * Wraps one DayOfWeek as a selectable item that raises change notification through MVVM Light and
 * tells its owner, through a callback, whenever the user's selection really changes.
 */
using System;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common
{
    public class DayOfWeekViewModel : ViewModelBase
    {
        private bool _isSelected;

        public DayOfWeekViewModel(DayOfWeek value, Action<DayOfWeekViewModel> selectionChangedCallback)
        {
            Value = value;
            SelectionChangedCallback = selectionChangedCallback;
        }

        public DayOfWeek Value { get; set; }

        private Action<DayOfWeekViewModel> SelectionChangedCallback { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (SetIsSelected(value))
                {
                    SelectionChangedCallback.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Updates the flag and notifies bindings without invoking the callback, so an owner can
        /// set selection silently; returns true only when the value changed.
        /// </summary>
        public bool SetIsSelected(bool value)
        {
            return Set(() => IsSelected, ref _isSelected, value);
        }
    }
}
