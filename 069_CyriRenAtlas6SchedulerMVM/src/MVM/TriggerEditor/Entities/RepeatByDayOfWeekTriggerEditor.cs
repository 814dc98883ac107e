/*
 * Editor for weekly repeats on chosen weekdays, which the view model picks for triggers that
 * repeat by week. It registers a multi-selection weekday component with the base editor, so the
 * editor system loads, builds and validates that component with the rest.
 */
using System;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities
{
    public class RepeatByDayOfWeekTriggerEditor : RepeatTriggerEditorBase
    {
        public RepeatByDayOfWeekTriggerEditor(TriggerEditorSharedComponent sharedComponent)
            : base(sharedComponent, RepeatIntervalMode.ByDayOfWeek)
        {
            DayOfWeekComponent = AddComponent(new DayOfWeekMultiSelectionComponent());
        }

        public DayOfWeekMultiSelectionComponent DayOfWeekComponent { get; }

        public static RepeatByDayOfWeekTriggerEditor Sample
        {
            get
            {
                var editor = new RepeatByDayOfWeekTriggerEditor(TriggerEditorSharedComponent.SampleForever);
                // The sample selects Monday and Wednesday through SetSelectedDay rather than an
                // initializer.
                editor.DayOfWeekComponent.SetSelectedDay(DayOfWeek.Monday);
                editor.DayOfWeekComponent.SetSelectedDay(DayOfWeek.Wednesday);
                return editor;
            }
        }
    }
}
