/*
 * A day-of-week trigger component limited to one day: OnDaySelectionChanged makes the chosen entry
 * the only selected one, and both copying from another component and loading a trigger go through
 * it. BuildTrigger writes that single day to the trigger, and GetSelectedDays reports it alone.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using System;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public class DayOfWeekSingleSelectionComponent : DayOfWeekComponent
    {
        private DayOfWeekViewModel _selectedDayOfWeek;
        protected override void OnDaySelectionChanged(DayOfWeekViewModel selection)
        {
            SelectedDayOfWeek = selection;
            foreach (var day in DayOfWeekList)
            {
                // Marks only the chosen entry and clears the rest, keeping a single selection.
                day.SetIsSelected(day == SelectedDayOfWeek);
            }
        }
        public override IEnumerable<DayOfWeek> GetSelectedDays()
        {
            return new[] { SelectedDayOfWeek.Value };
        }
        protected override void CopyFrom(DayOfWeekComponent component)
        {
            var selectedDays = component?.GetSelectedDays().ToList() ?? new List<DayOfWeek>();
            if (selectedDays.Any())
            {
                // Only the source's first day is kept; from a multi-day source with Tuesday and
                // Saturday, whichever comes first in its list is kept.
                OnDaySelectionChanged(DayOfWeekList.First(item => item.Value == selectedDays.First()));
            }
            else
            {
                OnDaySelectionChanged(DayOfWeekList.First());
            }
        }
        public DayOfWeekViewModel SelectedDayOfWeek 
        { 
            // Until something is chosen, the first list entry is taken and stored, so reads do not
            // see null while the list has entries.
            get { return _selectedDayOfWeek ?? (_selectedDayOfWeek = DayOfWeekList.First()); } 
            set { Set(() => SelectedDayOfWeek, ref _selectedDayOfWeek, value); }
        }
        public override void BuildTrigger(DataModels.Trigger trigger)
        {
            trigger.DayMode = DayMode.DayOfWeek;
            trigger.DaysOfWeek.Clear();
            trigger.DaysOfWeek.Add(SelectedDayOfWeek.Value);
        }

        public override void LoadTrigger(DataModels.Trigger trigger)
        {
            // An empty trigger defaults to Monday; a trigger with several days keeps only its
            // first.
            var dayOfWeekModel = trigger.DaysOfWeek.Any() ? trigger.DaysOfWeek.First() : DayOfWeek.Monday;
            OnDaySelectionChanged(DayOfWeekList.First(item => item.Value == dayOfWeekModel));
        }

        public override string GetError()
        {
            if (SelectedDayOfWeek == null)
            {
                return "Must specify valid day-of-week";
            }
            return null;
        }
    }
}
