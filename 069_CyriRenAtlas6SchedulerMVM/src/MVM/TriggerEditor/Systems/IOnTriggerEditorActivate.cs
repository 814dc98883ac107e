/*
 * Notified when the active repeat trigger editor changes, given both editors.
 */
namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems
{
    interface IOnTriggerEditorActivate
    {
        void OnActivate(Common.RepeatTriggerEditorBase previousActive, Common.RepeatTriggerEditorBase newActive);
    }
}
