/*
 * Editor for a trigger that fires once: it registers no components of its own and turns off the
 * repeat flag on the common component when it is constructed.
 */
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities
{
    public class OneTimeTriggerEditor : RepeatTriggerEditorBase
    {
        public OneTimeTriggerEditor(TriggerEditorSharedComponent sharedComponent)
            : base(sharedComponent, RepeatIntervalMode.OneTime)
        {
            FindComponentOfType<TriggerEditorCommonComponent>().IsRepeat = false;
        }

        /// <summary>
        /// Builds a fresh instance around SampleForever on each access.
        /// </summary>
        public static OneTimeTriggerEditor Sample => new OneTimeTriggerEditor(TriggerEditorSharedComponent.SampleForever);
    }
}
