/*
 * Editor for repeats every N days, used for day-unit triggers. It is also the fallback when a
 * month or year trigger's day mode matches neither case. It adds only an interval component to the
 * base editor's parts.
 */
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities
{
    public class RepeatByDayTriggerEditor : RepeatTriggerEditorBase
    {
        public RepeatByDayTriggerEditor(TriggerEditorSharedComponent sharedComponent)
            : base(sharedComponent, RepeatIntervalMode.ByDay)
        {
            IntervalComponent = AddComponent(new IntervalComponent());
        }

        public IntervalComponent IntervalComponent { get; }

        public static RepeatByDayTriggerEditor Sample
        {
            get
            {
                // Sample interval is 4.
                return new RepeatByDayTriggerEditor(TriggerEditorSharedComponent.SampleForever)
                {
                    IntervalComponent = {Interval = 4}
                };
            }
        }
    }
}
