/*
 * Runs editor-wide operations over an editor's components. Activation goes only to components that
 * implement IOnTriggerEditorActivate, while load, build and error checks go to every component.
 * GetError first returns the first non-empty component error. Only when there is none, the shared
 * repeat mode is EndDate and the editor repeats does it build a scratch trigger and report an
 * error if that trigger has no next fire time.
 */
using System.Linq;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems
{
    public static class TriggerEditorSystem
    {
        public static void OnActivate(RepeatTriggerEditorBase previousActive, RepeatTriggerEditorBase newActive)
        {
            foreach (var iOnTriggerEditorActivate in newActive.Components.OfType<IOnTriggerEditorActivate>())
            {
                iOnTriggerEditorActivate.OnActivate(previousActive, newActive);
            }
        }

        public static void LoadTrigger(RepeatTriggerEditorBase editor, Trigger trigger)
        {
            foreach (var component in editor.Components)
            {
                component.LoadTrigger(trigger);
            }
        }

        public static void BuildTrigger(RepeatTriggerEditorBase editor, Trigger trigger)
        {
            foreach (var component in editor.Components)
            {
                component.BuildTrigger(trigger);
            }
        }

        /// <summary>
        /// Select is lazy, so GetError stops being called once a component returns a message. The
        /// result is null when every component passes.
        /// </summary>
        private static string GetComponentsError(RepeatTriggerEditorBase editor)
        {
            return editor.Components.Select(component => component.GetError())
                .FirstOrDefault(e => !string.IsNullOrEmpty(e));
        }

        public static string GetError(RepeatTriggerEditorBase editor)
        {
            var error = GetComponentsError(editor);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            var triggerComponent = editor.FindComponentOfType<TriggerEditorCommonComponent>();
            var sharedComponent = editor.FindComponentOfType<TriggerEditorSharedComponent>();

            var isRepeat = triggerComponent.IsRepeat;
            if (sharedComponent.RepeatMode == RepeatUntilViewModel.EndDate && isRepeat)
            {
                // A throwaway trigger receives the built settings, so the never-fires check does
                // not alter the trigger being edited.
                var trigger = Trigger.EveryMinute(0);
                BuildTrigger(editor, trigger);
                if (!trigger.EnumerateNextFireTime().Any())
                {
                    error = "The schedule trigger will never fire.";
                }
            }

            // No error comes back as null or an empty string.
            return error;
        }
    }
}
