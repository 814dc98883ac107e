/*
 * Contract each editor component fulfils: copy a Trigger into its properties, write them back, and
 * report a validation message.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common
{
    public abstract class TriggerEditorComponentBase : ViewModelBase
    {
        public abstract void LoadTrigger(Trigger trigger);

        public abstract void BuildTrigger(Trigger trigger);

        /// <summary>
        /// The implementations shown return null when valid and a message otherwise.
        /// </summary>
        public abstract string GetError();
    }
}
