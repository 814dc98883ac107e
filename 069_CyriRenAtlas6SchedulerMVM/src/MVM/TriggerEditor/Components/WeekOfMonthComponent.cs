/*
 * Holds the week-of-month choice for a repeat trigger editor, offering First through Fourth and
 * Last, copying it to and from the trigger and always reporting no error. When its editor becomes
 * active, it carries over the choice from the previously active editor's own WeekOfMonthComponent,
 * or resets to First if there is none.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public class WeekOfMonthComponent : TriggerEditorComponentBase, IOnTriggerEditorActivate
    {
        private WeekOfMonth _weekOfMonth;
        public WeekOfMonthComponent()
        {
            AvailableWeekOfMonths = new List<WeekOfMonth>(new[]
            {
                WeekOfMonth.First,
                WeekOfMonth.Second,
                WeekOfMonth.Third,
                WeekOfMonth.Fourth,
                WeekOfMonth.Last
            });
        }
        public List<WeekOfMonth> AvailableWeekOfMonths
        {
            get;
            set;
        }
        public WeekOfMonth WeekOfMonth
        {
            get { return _weekOfMonth; }
            set { Set(() => WeekOfMonth, ref _weekOfMonth, value); }
        }

        public override void LoadTrigger(Trigger trigger)
        {
            WeekOfMonth = trigger.WeekOfMonth;
        }

        public override void BuildTrigger(Trigger trigger)
        {
            trigger.WeekOfMonth = WeekOfMonth;
        }

        public override string GetError()
        {
            return null;
        }

        void IOnTriggerEditorActivate.OnActivate(RepeatTriggerEditorBase previousActive, RepeatTriggerEditorBase newActive)
        {
            var weekOfMonth = previousActive?.FindComponentOfType<WeekOfMonthComponent>();
            // A null previous editor, or one without this component, gives First.
            WeekOfMonth = weekOfMonth?.WeekOfMonth ?? DataModels.WeekOfMonth.First;
        }
    }
}
