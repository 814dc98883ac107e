/*
 * Holds one trigger editor as a list of components, each of which loads, builds and validates one
 * part of a Trigger. The constructor registers the shared component first and then a common
 * component built from the repeat mode. Derived editors add more components through AddComponent,
 * and other code finds them by type.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common
{
    public abstract class RepeatTriggerEditorBase : ViewModelBase
    {
        protected RepeatTriggerEditorBase(TriggerEditorSharedComponent sharedComponent, RepeatIntervalMode mode)
        {
            Shared = AddComponent(sharedComponent);
            Common = AddComponent(new TriggerEditorCommonComponent(mode));
        }

        public List<TriggerEditorComponentBase> Components { get; } = new List<TriggerEditorComponentBase>();

        public TriggerEditorSharedComponent Shared { get; }
        public TriggerEditorCommonComponent Common { get; }

        public RepeatIntervalMode Mode => Common.Mode;
        public string Title => Common.Title;
        
        public T AddComponent<T>(T component) where T : TriggerEditorComponentBase
        {
            Components.Add(component);
            return component;
        }

        /// <summary>
        /// Returns the first registered component that is a T or derives from it, in insertion
        /// order, or null when none matches.
        /// </summary>
        public T FindComponentOfType<T>() where T : TriggerEditorComponentBase
        {
            return Components.OfType<T>().FirstOrDefault();
        }
    }
}
