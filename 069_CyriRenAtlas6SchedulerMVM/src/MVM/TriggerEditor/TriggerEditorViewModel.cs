/*
 * Holds one editor per repeat mode, all built on a single shared component so settings kept there
 * carry over when the user switches editors. On construction it maps the incoming trigger to a
 * mode, activates the matching editor and loads the trigger into it. ApplyChanges writes the
 * active editor's components back into that same trigger, and GetError validates only the active
 * editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Quartz;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Entities;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;
using CyriRen.Atlas6.Scheduler.MVM.Reporter;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor
{
    public class TriggerEditorViewModel : ViewModelBase
    {
        private RepeatTriggerEditorBase _activeEditor;

        public TriggerEditorViewModel(Trigger trigger, IViewService viewService)
        {
            ViewService = viewService;
            var sharedComponent = new TriggerEditorSharedComponent();
            // Every mode GetTriggerRepeatMode can return has an editor here; First in LoadTrigger
            // throws if one were missing.
            Editors = new List<RepeatTriggerEditorBase>(new RepeatTriggerEditorBase[]
            {
                new OneTimeTriggerEditor(sharedComponent),
                new RepeatByTimeTriggerEditor(sharedComponent),
                new RepeatByDayTriggerEditor(sharedComponent),
                new RepeatByDayOfWeekTriggerEditor(sharedComponent),
                new RepeatByDayOfMonthTriggerEditor(sharedComponent),
                new RepeatByWeekOfMonthTriggerEditor(sharedComponent),
                new RepeatByDayOfYearTriggerEditor(sharedComponent),
                new RepeatByWeekOfYearTriggerEditor(sharedComponent),
            });

            LoadTrigger(trigger);
        }

        /// <summary>
        /// Trigger must be stored first because GetTriggerRepeatMode reads the unit from this
        /// property. Activating the editor runs its hooks before the trigger is loaded, and only
        /// that editor is loaded.
        /// </summary>
        private void LoadTrigger(Trigger trigger)
        {
            Trigger = trigger;

            var repeatMode = GetTriggerRepeatMode(trigger);
            ActiveEditor = Editors.First(editor => editor.Mode == repeatMode);

            TriggerEditorSystem.LoadTrigger(ActiveEditor, trigger);
        }

        private Trigger Trigger { get; set; }

        private IViewService ViewService { get; set; }

        public List<RepeatTriggerEditorBase> Editors { get; }

        public RepeatTriggerEditorBase ActiveEditor
        {
            get { return _activeEditor; }
            set
            {
                // Captured before Set overwrites the field. On the first assignment, from the
                // constructor, it is null, so hooks receive a null previous editor.
                var previousActive = _activeEditor;
                // Hooks run only when the value actually changes and is not null, so reselecting
                // the same editor runs none.
                if (Set(() => ActiveEditor, ref _activeEditor, value) && ActiveEditor != null)
                {
                    TriggerEditorSystem.OnActivate(previousActive, ActiveEditor);
                }
            }
        }

        /// <summary>
        /// A non-repeating trigger maps to OneTime. For repeating ones, second, minute and hour all
        /// give ByTime. Month and year split on DayMode, so Month with DayOfWeek gives
        /// ByWeekOfMonth. Any other day mode keeps the ByDay default, and an unlisted unit throws.
        /// </summary>
        private RepeatIntervalMode GetTriggerRepeatMode(Trigger trigger)
        {
            var dayMode = trigger.DayMode;
            RepeatIntervalMode repeatMode = RepeatIntervalMode.ByDay;
            if (trigger.IsRepeat)
            {
                switch (Trigger.Unit)
                {
                    case IntervalUnit.Second:
                        repeatMode = RepeatIntervalMode.ByTime;
                        break;
                    case IntervalUnit.Minute:
                        repeatMode = RepeatIntervalMode.ByTime;
                        break;
                    case IntervalUnit.Hour:
                        repeatMode = RepeatIntervalMode.ByTime;
                        break;
                    case IntervalUnit.Day:
                        repeatMode = RepeatIntervalMode.ByDay;
                        break;
                    case IntervalUnit.Week:
                        repeatMode = RepeatIntervalMode.ByDayOfWeek;
                        break;
                    case IntervalUnit.Month:
                        switch (dayMode)
                        {
                            case DayMode.DayOfMonth:
                                repeatMode = RepeatIntervalMode.ByDayOfMonth;
                                break;
                            case DayMode.DayOfWeek:
                                repeatMode = RepeatIntervalMode.ByWeekOfMonth;
                                break;
                        }

                        break;
                    case IntervalUnit.Year:
                        switch (dayMode)
                        {
                            case DayMode.DayOfMonth:
                                repeatMode = RepeatIntervalMode.ByDayOfYear;
                                break;
                            case DayMode.DayOfWeek:
                                repeatMode = RepeatIntervalMode.ByWeekOfYear;
                                break;
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                repeatMode = RepeatIntervalMode.OneTime;
            }

            return repeatMode;
        }

        /// <summary>
        /// State in inactive editors is not checked.
        /// </summary>
        public string GetError()
        {
            return TriggerEditorSystem.GetError(ActiveEditor);
        }

        /// <summary>
        /// Builds into the trigger the view model was constructed with, not a new one.
        /// </summary>
        public void ApplyChanges()
        {
            BuildTrigger(Trigger);
        }

        public void BuildTrigger(Trigger trigger)
        {
            TriggerEditorSystem.BuildTrigger(ActiveEditor, trigger);

            // Holding left Ctrl during a build shows the trigger's XML from Util.GetXml through
            // the view service, if one was supplied.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
            {
                var xml = Util.GetXml(trigger, true);
                ViewService?.ShowInfoMessage(xml);
            }
        }
    }
}
