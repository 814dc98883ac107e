/*
 * Edits a time-based repeat: a Quartz IntervalUnit plus an interval count, both written back to
 * the trigger. TimeIntervalSource offers the choices for the current unit, and changing the unit
 * clamps the interval to the new maximum. On activation the values come from the previous editor's
 * TimeComponent, or default to one hour.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;
using Quartz;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public class TimeComponent : TriggerEditorComponentBase, IOnTriggerEditorActivate
    {
        private IntervalUnit _timeUnit;
        private int _timeInterval;

        public List<IntervalUnit> AvailableTimeModes { get; }

        public List<int> TimeIntervalSource
        {
            get
            {
                // Second and Minute allow 1 to 59 and Hour allows 1 to 23; any other unit gives an
                // empty list.
                switch (TimeUnit)
                {
                    case IntervalUnit.Second:
                        return Enumerable.Range(1, 59).ToList();

                    case IntervalUnit.Minute:
                        return Enumerable.Range(1, 59).ToList();

                    case IntervalUnit.Hour:
                        return Enumerable.Range(1, 23).ToList();

                    default:
                        return new List<int>();
                }
            }
        }

        public IntervalUnit TimeUnit
        {
            get { return _timeUnit; }
            set
            {
                if (Set(() => TimeUnit, ref _timeUnit, value))
                {
                    RaisePropertyChanged(() => TimeIntervalSource);
                    // The clamp runs only when the list is non-empty: an interval of 45 switched
                    // to Hour becomes 23, while a unit with no choices leaves it unchanged.
                    if (TimeIntervalSource.Any() && TimeInterval > TimeIntervalSource.Max())
                    {
                        TimeInterval = TimeIntervalSource.Max();
                    }
                }
            }
        }

        public override void LoadTrigger(Trigger trigger)
        {
            // Writes the backing fields directly, so no property change is raised and the clamp in
            // the TimeUnit setter does not run.
            _timeUnit = trigger.Unit;
            _timeInterval = trigger.Interval;
        }

        public override void BuildTrigger(Trigger trigger)
        {
            trigger.Unit = TimeUnit;
            trigger.Interval = TimeInterval;
        }

        public int TimeInterval
        {
            get { return _timeInterval; }
            set { Set(() => TimeInterval, ref _timeInterval, value); }
        }

        public override string GetError()
        {
            if (TimeInterval <= 0)
            {
                return "Invalid time interval";
            }
            return null;
        }

        void IOnTriggerEditorActivate.OnActivate(RepeatTriggerEditorBase previousActive, RepeatTriggerEditorBase newActive)
        {
            var component = previousActive?.FindComponentOfType<TimeComponent>();
            if (component != null)
            {
                // The interval is set before the unit so the unit setter can clamp the copied
                // value to the new range; the clamp only runs if the unit actually changes.
                TimeInterval = component.TimeInterval;
                TimeUnit = component.TimeUnit;
            }
            else
            {
                TimeInterval = 1;
                TimeUnit = IntervalUnit.Hour;
            }
        }
    }
}
