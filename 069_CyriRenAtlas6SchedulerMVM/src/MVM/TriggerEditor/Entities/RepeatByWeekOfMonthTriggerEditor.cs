/*
 * Editor for monthly repeats on one weekday in a given week of the month, which the view model
 * picks for month-unit triggers whose day mode is DayOfWeek. It registers a single-selection
 * weekday component, a week-of-month component and an interval component with the base editor.
 */
using System;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities
{
    public class RepeatByWeekOfMonthTriggerEditor : RepeatTriggerEditorBase
    {
        public RepeatByWeekOfMonthTriggerEditor(TriggerEditorSharedComponent sharedComponent)
            : base(sharedComponent, RepeatIntervalMode.ByWeekOfMonth)
        {
            DayOfWeekComponent = AddComponent(new DayOfWeekSingleSelectionComponent());
            WeekOfMonthComponent = AddComponent(new WeekOfMonthComponent());
            IntervalComponent = AddComponent(new IntervalComponent());
        }

        public DayOfWeekSingleSelectionComponent DayOfWeekComponent { get; }

        public WeekOfMonthComponent WeekOfMonthComponent { get; }

        public IntervalComponent IntervalComponent { get; }

        public static RepeatByWeekOfMonthTriggerEditor Sample
        {
            get
            {
                // Sample is Thursday of the last week with interval 4. The weekday goes through
                // SetSelectedDay and the other values through plain setters.
                var editor = new RepeatByWeekOfMonthTriggerEditor(TriggerEditorSharedComponent.SampleForever);
                editor.DayOfWeekComponent.SetSelectedDay(DayOfWeek.Thursday);
                editor.WeekOfMonthComponent.WeekOfMonth = WeekOfMonth.Last;
                editor.IntervalComponent.Interval = 4;
                return editor;
            }
        }
    }
}
