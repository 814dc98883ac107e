/*
 * Editor for repeats measured in seconds, minutes or hours; the view model maps all three units to
 * this one mode. It adds a time component that holds both the count and the Quartz IntervalUnit.
 * SampleLibrary supplies sample data: each of its properties builds a new editor with a time
 * interval of 2 and sets a different unit.
 */
using Quartz;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities
{
    public class RepeatByTimeTriggerEditor : RepeatTriggerEditorBase
    {
        public RepeatByTimeTriggerEditor(TriggerEditorSharedComponent sharedComponent)
            : base(sharedComponent, RepeatIntervalMode.ByTime)
        {
            TimeComponent = AddComponent(new TimeComponent());
        }

        public TimeComponent TimeComponent { get; }

        /// <summary>
        /// Returns a new library on each access, and each library property builds a new editor.
        /// </summary>
        public static SampleLibrary Sample => new SampleLibrary();

        public class SampleLibrary
        {
            /// <summary>
            /// Shared by the three properties so the samples differ only in unit. Because every
            /// call creates a new editor, the samples never share state.
            /// </summary>
            private static RepeatByTimeTriggerEditor Create()
            {
                return new RepeatByTimeTriggerEditor(TriggerEditorSharedComponent.SampleForever)
                {
                    TimeComponent = {TimeInterval = 2}
                };
            }

            public RepeatByTimeTriggerEditor Seconds
            {
                get
                {
                    var editor = Create();
                    editor.TimeComponent.TimeUnit = IntervalUnit.Second;
                    return editor;
                }
            }

            public RepeatByTimeTriggerEditor Minutes
            {
                get
                {
                    var editor = Create();
                    editor.TimeComponent.TimeUnit = IntervalUnit.Minute;
                    return editor;
                }
            }

            public RepeatByTimeTriggerEditor Hours
            {
                get
                {
                    var editor = Create();
                    editor.TimeComponent.TimeUnit = IntervalUnit.Hour;
                    return editor;
                }
            }
        }
    }
}
