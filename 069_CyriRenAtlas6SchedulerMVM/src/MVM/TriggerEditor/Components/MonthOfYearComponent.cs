/*
 * Edits the trigger's month of year as a number from 1 to 12 and validates it against
 * AvailableMonthsList. On activation it copies the previous editor's month or defaults to 1.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public class MonthOfYearComponent : TriggerEditorComponentBase, IOnTriggerEditorActivate
    {
        public MonthOfYearComponent()
        {
            AvailableMonthsList = new List<int>(Enumerable.Range(1, 12));
        }

        private int _monthOfYear;
        /// <summary>
        /// Also drives validation: GetError accepts only values in this list, so replacing the list
        /// through the setter changes which months pass.
        /// </summary>
        public List<int> AvailableMonthsList { get; set; }

        public int MonthOfYear
        {
            get { return _monthOfYear; }
            set { Set(() => MonthOfYear, ref _monthOfYear, value); }
        }

        public override void LoadTrigger(Trigger trigger)
        {
            MonthOfYear = trigger.MonthOfYear;
        }

        public override void BuildTrigger(Trigger trigger)
        {
            trigger.MonthOfYear = MonthOfYear;
        }

        public override string GetError()
        {
            // With the default list, 0 and 13 fail while 1 through 12 pass.
            if (!AvailableMonthsList.Contains(MonthOfYear))
            {
                return "Invalid month of year";
            }
            return null;
        }

        void IOnTriggerEditorActivate.OnActivate(
            RepeatTriggerEditorBase previousActive, RepeatTriggerEditorBase newActive)
        {
            MonthOfYear = previousActive?.FindComponentOfType<MonthOfYearComponent>()?.MonthOfYear ?? 1;
        }
    }
}
