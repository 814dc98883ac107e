/*
 * A day-of-week trigger component where any number of days can be chosen: each entry in
 * DayOfWeekList carries its own IsSelected flag, LoadTrigger and BuildTrigger map those flags to
 * and from the trigger's DaysOfWeek, and GetError requires at least one selected day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public class DayOfWeekMultiSelectionComponent : DayOfWeekComponent
    {
        /// <summary>
        /// Empty: selecting one day leaves the others as they are.
        /// </summary>
        protected override void OnDaySelectionChanged(DayOfWeekViewModel selection)
        {
        }
        public override IEnumerable<DayOfWeek> GetSelectedDays()
        {
            return DayOfWeekList
                .Where(item => item.IsSelected)
                .Select(item => item.Value);
        }
        protected override void CopyFrom(DayOfWeekComponent component)
        {
            // A null source, or one with no days, falls back to Monday alone; otherwise the
            // source's days are selected, so Tuesday and Saturday select exactly those two.
            var selectedDays = component?.GetSelectedDays().ToList() ?? new List<DayOfWeek>();
            if (!selectedDays.Any())
            {
                selectedDays.Add(DayOfWeek.Monday);
            }

            foreach (var day in DayOfWeekList)
            {
                day.IsSelected = selectedDays.Contains(day.Value);
            }
        }
        public override void BuildTrigger(DataModels.Trigger trigger)
        {
            trigger.DayMode = DayMode.DayOfWeek;
            // The trigger's days are replaced, not merged, and are added in DayOfWeekList order
            // rather than the order they were clicked.
            trigger.DaysOfWeek.Clear();
            foreach (var item in DayOfWeekList)
            {
                if (item.IsSelected)
                {
                    trigger.DaysOfWeek.Add(item.Value);
                }
            }
        }
        public override void LoadTrigger(DataModels.Trigger trigger)
        {
            // An empty DaysOfWeek leaves nothing selected, which GetError then reports.
            foreach (var day in DayOfWeekList)
            {
                day.IsSelected = trigger.DaysOfWeek.Contains(day.Value);
            }
        }
        public override string GetError()
        {
            if (!DayOfWeekList.Any(item => item.IsSelected))
            {
                return "Must specify at least 1 day-of-week";
            }
            return null;
        }
    }
}
