/*
 * Editor for yearly repeats on one weekday in a given week of a given month, which the view model
 * picks for year-unit triggers whose day mode is DayOfWeek. It has the same weekday, week-of-month
 * and interval components as the monthly week editor, plus a month-of-year component. The editor
 * system treats all four like any other component.
 */
using System;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities
{
    public class RepeatByWeekOfYearTriggerEditor : RepeatTriggerEditorBase
    {
        public RepeatByWeekOfYearTriggerEditor(TriggerEditorSharedComponent sharedComponent)
            : base(sharedComponent, RepeatIntervalMode.ByWeekOfYear)
        {
            DayOfWeekComponent = AddComponent(new DayOfWeekSingleSelectionComponent());
            WeekOfMonthComponent = AddComponent(new WeekOfMonthComponent());
            MonthOfYearComponent = AddComponent(new MonthOfYearComponent());
            IntervalComponent = AddComponent(new IntervalComponent());
        }

        public DayOfWeekSingleSelectionComponent DayOfWeekComponent { get; }

        public WeekOfMonthComponent WeekOfMonthComponent { get; }

        public IntervalComponent IntervalComponent { get; }

        public MonthOfYearComponent MonthOfYearComponent { get; }

        public static RepeatByWeekOfYearTriggerEditor Sample
        {
            get
            {
                // The sample sets the interval (4) in an initializer and the rest afterwards:
                // Friday, third week, month 4.
                var editor = new RepeatByWeekOfYearTriggerEditor(TriggerEditorSharedComponent.SampleForever)
                {
                    IntervalComponent = {Interval = 4}
                };
                editor.DayOfWeekComponent.SetSelectedDay(DayOfWeek.Friday);
                editor.MonthOfYearComponent.MonthOfYear = 4;
                editor.WeekOfMonthComponent.WeekOfMonth = WeekOfMonth.Third;
                return editor;
            }
        }
    }
}
