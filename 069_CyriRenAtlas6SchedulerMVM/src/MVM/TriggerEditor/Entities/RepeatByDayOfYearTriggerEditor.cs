/*
 * Editor for yearly repeats on a fixed month and day, which the view model picks for year-unit
 * triggers whose day mode is DayOfMonth. It registers interval, day-of-month and month-of-year
 * components with the base editor. The editor system then loads, builds and validates them like
 * any other components.
 */
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities
{
    public class RepeatByDayOfYearTriggerEditor : RepeatTriggerEditorBase
    {
        public RepeatByDayOfYearTriggerEditor(TriggerEditorSharedComponent sharedComponent)
            : base(sharedComponent, RepeatIntervalMode.ByDayOfYear)
        {
            IntervalComponent = AddComponent(new IntervalComponent());
            DayOfMonthComponent = AddComponent(new DayOfMonthComponent());
            MonthOfYearComponent = AddComponent(new MonthOfYearComponent());
        }

        public IntervalComponent IntervalComponent { get; }

        public MonthOfYearComponent MonthOfYearComponent { get; }

        public DayOfMonthComponent DayOfMonthComponent { get; }

        public static RepeatByDayOfYearTriggerEditor Sample
        {
            get
            {
                // Sample values are interval 2, month 3 and day 4.
                return new RepeatByDayOfYearTriggerEditor(TriggerEditorSharedComponent.SampleForever)
                {
                    IntervalComponent = {Interval = 2},
                    MonthOfYearComponent = {MonthOfYear = 3},
                    DayOfMonthComponent = {DayOfMonth = 4}
                };
            }
        }
    }
}
