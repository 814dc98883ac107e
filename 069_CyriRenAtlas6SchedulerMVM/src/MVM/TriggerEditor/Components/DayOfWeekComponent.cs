/*
 * Abstract base for day-of-week selection. It builds one view model per weekday, Monday first, and
 * wires each one to call back into OnDaySelectionChanged, so subclasses decide how a selection is
 * stored and what GetSelectedDays returns. Subclasses also implement the trigger load, build and
 * error members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public abstract class DayOfWeekComponent : TriggerEditorComponentBase, IOnTriggerEditorActivate
    {
        protected DayOfWeekComponent()
        {
            DayOfWeekList =
                new[]
                {
                    DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, 
                    DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, 
                    DayOfWeek.Sunday
                }
                .Select(day => new DayOfWeekViewModel(day, OnDaySelectionChanged))
                .ToList();
        }

        protected abstract void OnDaySelectionChanged(DayOfWeekViewModel selection);

        public abstract IEnumerable<DayOfWeek> GetSelectedDays();

        /// <summary>
        /// Routes a selection made in code through the same callback the view models use. First
        /// throws if the day is not in the list, though all seven weekday values are present.
        /// </summary>
        public void SetSelectedDay(DayOfWeek dayOfWeek)
        {
            var day = DayOfWeekList.First(item => item.Value == dayOfWeek);
            OnDaySelectionChanged(day);
        }

        public List<DayOfWeekViewModel> DayOfWeekList { get; }

        void IOnTriggerEditorActivate.OnActivate(RepeatTriggerEditorBase previousActive, RepeatTriggerEditorBase newActive)
        {
            // OfType matches any subclass, so a selection is copied between different
            // DayOfWeekComponent kinds; with no match the current selection stays as it is.
            var component = previousActive?.FindComponentOfType<DayOfWeekComponent>();
            if (component != null)
            {
                CopyFrom(component);
            }
        }

        protected abstract void CopyFrom(DayOfWeekComponent component);
    }
}
