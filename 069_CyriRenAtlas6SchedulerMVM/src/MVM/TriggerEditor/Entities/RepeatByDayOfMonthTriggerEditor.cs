/*
 * Editor for monthly repeats on a fixed day of the month, which the view model picks for
 * month-unit triggers whose day mode is DayOfMonth. The constructor registers an interval
 * component and a day-of-month component with the base, so the editor system loads, builds and
 * validates them alongside the base parts.
 */
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities
{
    public class RepeatByDayOfMonthTriggerEditor : RepeatTriggerEditorBase
    {
        public RepeatByDayOfMonthTriggerEditor(TriggerEditorSharedComponent sharedComponent)
            : base(sharedComponent, RepeatIntervalMode.ByDayOfMonth)
        {
            IntervalComponent = AddComponent(new IntervalComponent());
            DayOfMonthComponent = AddComponent(new DayOfMonthComponent());
        }

        public IntervalComponent IntervalComponent { get; }

        public DayOfMonthComponent DayOfMonthComponent { get; }

        public static RepeatByDayOfMonthTriggerEditor Sample
        {
            get
            {
                // Sample values are day 4 and interval 5, set through nested initializers on the
                // get-only properties.
                return new RepeatByDayOfMonthTriggerEditor(TriggerEditorSharedComponent.SampleForever)
                {
                    DayOfMonthComponent = {DayOfMonth = 4},
                    IntervalComponent = {Interval = 5}
                };
            }
        }
    }
}
