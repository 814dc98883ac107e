/*
 * Derives fixed trigger settings from the repeat mode chosen at construction: the Quartz interval
 * unit, whether the trigger repeats, and a display title. Modes map to Hour, Day, Week, Month or
 * Year, and only OneTime turns repetition off. These values are never read from a trigger, so an
 * editor's unit depends only on the mode it was built with, and BuildTrigger stamps them onto the
 * trigger.
 */
using System;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using Quartz;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public class TriggerEditorCommonComponent : TriggerEditorComponentBase
    {
        public TriggerEditorCommonComponent(RepeatIntervalMode mode)
        {
            Mode = mode;
            IntervalUnit intervalUnit;
            var repeatEnabled = true;
            // ByDayOfMonth and ByWeekOfMonth share Month, and ByDayOfYear and ByWeekOfYear share
            // Year; an undefined mode throws here, before GetTitle runs.
            switch (mode)
            {
                case RepeatIntervalMode.OneTime:
                    intervalUnit = IntervalUnit.Hour;
                    repeatEnabled = false;
                    break;
                case RepeatIntervalMode.ByTime:
                    intervalUnit = IntervalUnit.Hour;
                    break;
                case RepeatIntervalMode.ByDay:
                    intervalUnit = IntervalUnit.Day;
                    break;
                case RepeatIntervalMode.ByDayOfWeek:
                    intervalUnit = IntervalUnit.Week;
                    break;
                case RepeatIntervalMode.ByDayOfMonth:
                case RepeatIntervalMode.ByWeekOfMonth:
                    intervalUnit = IntervalUnit.Month;
                    break;
                case RepeatIntervalMode.ByDayOfYear:
                case RepeatIntervalMode.ByWeekOfYear:
                    intervalUnit = IntervalUnit.Year;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
            // IsRepeat keeps a public setter, unlike Mode, IntervalUnit and Title, which are fixed
            // after construction.
            IsRepeat = repeatEnabled;
            IntervalUnit = intervalUnit;
            Title = GetTitle(Mode);
        }
        public bool IsRepeat { get; set; }

        public RepeatIntervalMode Mode { get; }

        public IntervalUnit IntervalUnit { get; }

        public string Title { get; }

        static string GetTitle(RepeatIntervalMode mode)
        {
            switch (mode)
            {
                case RepeatIntervalMode.OneTime:
                    return "One time only";
                case RepeatIntervalMode.ByTime:
                    return "By time (hour, minute, seconds)";
                case RepeatIntervalMode.ByDay:
                    return "By day";
                case RepeatIntervalMode.ByDayOfWeek:
                    return "By week";
                case RepeatIntervalMode.ByDayOfMonth:
                    return "By day of month";
                case RepeatIntervalMode.ByWeekOfMonth:
                    return "By week of month";
                case RepeatIntervalMode.ByDayOfYear:
                    return "By day of year";
                case RepeatIntervalMode.ByWeekOfYear:
                    return "By week of year";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Does nothing, because mode, unit and repeat flag come from the constructor, not from the
        /// trigger.
        /// </summary>
        public override void LoadTrigger(Trigger trigger)
        {
        }

        /// <summary>
        /// TimeComponent also writes trigger.Unit, so when both build the same trigger the one that
        /// runs last decides the unit.
        /// </summary>
        public override void BuildTrigger(Trigger trigger)
        {
            trigger.IsRepeat = IsRepeat;
            trigger.Unit = IntervalUnit;
        }

        /// <summary>
        /// This component never reports an error.
        /// </summary>
        public override string GetError()
        {
            return null;
        }
    }
}
