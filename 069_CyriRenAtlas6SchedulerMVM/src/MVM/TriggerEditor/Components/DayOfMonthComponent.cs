/*
 * Edits the day-of-month part of a trigger. It loads the day, writes it back with DayMode set to
 * DayOfMonth, and rejects zero or negative values. On activation it takes the value from the
 * previous editor's matching component, or 1 if there is none.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public class DayOfMonthComponent : TriggerEditorComponentBase, IOnTriggerEditorActivate
    {
        private int _dayOfMonth;

        public int DayOfMonth
        {
            get { return _dayOfMonth; }
            set { Set(() => DayOfMonth, ref _dayOfMonth, value); }
        }

        public override void LoadTrigger(Trigger trigger)
        {
            DayOfMonth = trigger.DayOfMonth;
        }

        public override void BuildTrigger(Trigger trigger)
        {
            trigger.DayMode = DayMode.DayOfMonth;
            trigger.DayOfMonth = DayOfMonth;
        }

        /// <summary>
        /// Only values at or below zero fail; for example 0 gives the message and 31 passes.
        /// </summary>
        public override string GetError()
        {
            if (DayOfMonth <= 0)
            {
                return "Must specify valid day of month";
            }
            return null;
        }

        void IOnTriggerEditorActivate.OnActivate(RepeatTriggerEditorBase previousActive, RepeatTriggerEditorBase newActive)
        {
            // The null-conditional chain yields 1 when there is no previous editor or the previous
            // editor has no DayOfMonthComponent.
            DayOfMonth = previousActive?.FindComponentOfType<DayOfMonthComponent>()?.DayOfMonth ?? 1;
        }
    }
}
