/*
 * Holds the settings all repeat editors share: start date, end date, and the repeat-until choice
 * of forever, a count, or an end date. The setters keep dependent WPF Visibility properties
 * refreshed, so the count or end-date field shows only in its matching mode, and the repeat-until
 * section shows only when the active editor repeats. Dates are held in local time, converted from
 * the trigger's UTC values on load, and written back through SetStartDate and SetEndDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using Trigger = CyriRen.Atlas6.Scheduler.MVM.DataModels.Trigger;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Systems;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components
{
    public class TriggerEditorSharedComponent : TriggerEditorComponentBase, IOnTriggerEditorActivate
    {
        private int _repeatCount;
        private DateTime _endDate;
        private bool _isRepeatUntilVisible;
        private RepeatUntilViewModel _repeatMode;
        private DateTime _startDate;

        public TriggerEditorSharedComponent()
        {
            RepeatModeList = new List<RepeatUntilViewModel>
            {
                RepeatUntilViewModel.Forever, RepeatUntilViewModel.Count, RepeatUntilViewModel.EndDate
            };
        }

        public int RepeatCount
        {
            get { return _repeatCount; }
            set { Set(() => RepeatCount, ref _repeatCount, value); }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { Set(() => EndDate, ref _endDate, value); }
        }

        public RepeatUntilViewModel RepeatMode
        {
            get { return _repeatMode; }
            set
            {
                // Both visibilities derive from RepeatMode and are raised even when Set reports no
                // change.
                Set(() => RepeatMode, ref _repeatMode, value);
                RaisePropertyChanged(() => EndDateVisibility);
                RaisePropertyChanged(() => CountVisibility);
            }
        }

        public List<RepeatUntilViewModel> RepeatModeList { get; }

        public bool IsRepeatUntilVisible
        {
            get { return _isRepeatUntilVisible; }
            set
            {
                Set(() => IsRepeatUntilVisible, ref _isRepeatUntilVisible, value);
                RaisePropertyChanged(() => RepeatUntilVisibility);
            }
        }

        public Visibility RepeatUntilVisibility
        {
            get
            {
                if (!IsRepeatUntilVisible)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility EndDateVisibility
        {
            // Visible only when RepeatMode is exactly EndDate; a null RepeatMode collapses both
            // this and CountVisibility.
            get { return RepeatMode != RepeatUntilViewModel.EndDate ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility CountVisibility
        {
            get { return RepeatMode != RepeatUntilViewModel.Count ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>
        /// Each get builds a new instance preset to one repeat mode. The object initializer runs
        /// the RepeatMode setter, so the visibilities are already raised.
        /// </summary>
        public static TriggerEditorSharedComponent SampleForever
        {
            get
            {
                return new TriggerEditorSharedComponent
                {
                    RepeatMode = RepeatUntilViewModel.Forever
                };
            }
        }

        public static TriggerEditorSharedComponent SampleCount
        {
            get
            {
                return new TriggerEditorSharedComponent
                {
                    RepeatMode = RepeatUntilViewModel.Count,
                    RepeatCount = 10
                };
            }
        }

        public static TriggerEditorSharedComponent SampleEndDate
        {
            get
            {
                return new TriggerEditorSharedComponent
                {
                    RepeatMode = RepeatUntilViewModel.EndDate,
                    EndDate = DateTime.Now,
                    RepeatCount = 10
                };
            }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                // Adjusts only when the value actually changed. If the new start is later than the
                // end, the end moves to one day after the start, keeping the end after the start.
                if (Set(() => StartDate, ref _startDate, value))
                {
                    if (StartDate > EndDate)
                    {
                        EndDate = StartDate.AddDays(1);
                    }
                }
            }
        }
        
        public override void LoadTrigger(Trigger trigger)
        {
            // Writes the backing fields directly, so no change notifications fire and the
            // StartDate adjustment is skipped. First throws if no RepeatModeList entry has the
            // trigger's RepeatUntil value.
            _repeatCount = trigger.RepeatCount;
            _repeatMode = RepeatModeList.First(item => item.Value == trigger.RepeatUntil);
            _endDate = trigger.EndDateUtc.ToLocalTime();
            _startDate = trigger.StartDateUtc.ToLocalTime();
        }

        public override void BuildTrigger(Trigger trigger)
        {
            trigger.RepeatCount = RepeatCount;
            trigger.RepeatUntil = RepeatMode.Value;
            trigger.SetStartDate(StartDate);
            trigger.SetEndDate(EndDate);
        }

        public override string GetError()
        {
            // The end date is checked only in EndDate mode, and it is compared against the local
            // current time, matching the local dates held here.
            if (RepeatMode == RepeatUntilViewModel.EndDate && EndDate < DateTime.Now)
            {
                return "End date cannot be in the past";
            }
            return null;
        }

        void IOnTriggerEditorActivate.OnActivate(RepeatTriggerEditorBase previousActive, RepeatTriggerEditorBase newActive)
        {
            // Reads the newly active editor, not the previous one, so newActive must not be null.
            // Visibility is first reset to true, then cleared again when there is no common
            // component or it does not repeat; in that case RepeatMode is also forced to Forever.
            var commonComponent = newActive.FindComponentOfType<TriggerEditorCommonComponent>();
            IsRepeatUntilVisible = true;
            if (commonComponent == null || !commonComponent.IsRepeat)
            {
                IsRepeatUntilVisible = false;
                RepeatMode = RepeatUntilViewModel.Forever;
            }
        }
    }
}
