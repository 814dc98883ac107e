/*
 * Edits the trigger's repeat interval count. It loads and writes Interval, rejects values at or
 * below zero, and on activation copies the previous editor's interval or falls back to 1.
 */
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public class IntervalComponent : TriggerEditorComponentBase, IOnTriggerEditorActivate
    {
        private int _interval;

        public int Interval
        {
            get { return _interval; }
            set { Set(() => Interval, ref _interval, value); }
        }

        public override void LoadTrigger(Trigger trigger)
        {
            Interval = trigger.Interval;
        }

        public override void BuildTrigger(Trigger trigger)
        {
            trigger.Interval = Interval;
        }

        public override string GetError()
        {
            if (Interval <= 0)
            {
                return "Invalid interval";
            }
            return null;
        }

        /// <summary>
        /// For example, a previous editor holding an IntervalComponent with 3 gives 3; a previous
        /// editor without one, or no previous editor, gives 1.
        /// </summary>
        void IOnTriggerEditorActivate.OnActivate(RepeatTriggerEditorBase previousActive, RepeatTriggerEditorBase newActive)
        {
            Interval = previousActive?.FindComponentOfType<IntervalComponent>()?.Interval ?? 1;
        }
    }
}
