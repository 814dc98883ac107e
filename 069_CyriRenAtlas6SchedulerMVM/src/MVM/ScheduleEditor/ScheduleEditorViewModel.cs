/*
 * Drives the dialog that edits one refresh job: a title, a trigger editor built from the job's
 * trigger and a profile selector built for the same job. Edits stay in these editors until
 * ApplyChanges writes title, trigger and profile back to the job and closes the dialog with
 * IsCancel cleared; CancelCommand closes it with IsCancel set. PreviewScheduleCommand builds a
 * scratch trigger from the current editor state to list upcoming run times without touching the
 * job. Title is validated through IDataErrorInfo, and the nested SampleBuilder assembles sample
 * editors through chained property reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor
{
    public class ScheduleEditorViewModel : ViewModelBase, IDataErrorInfo
    {
        private string _title;
        public string SampleError { get; set; }
        public static SampleBuilder Sample
        {
            get { return new SampleBuilder(); }
        }
        /// <summary>
        /// Each interval property builds a new list on every read; Enumerable.Range(1, n) yields 1
        /// through n, for example 1 to 31 here.
        /// </summary>
        public static IList<int> DayIntervals
        {
            get { return Enumerable.Range(1, 31).ToList(); }
        }
        public static IList<int> WeeklIntervals
        {
            get { return Enumerable.Range(1, 52).ToList(); }
        }
        public static IList<int> MonthIntervals
        {
            get { return Enumerable.Range(1, 12).ToList(); }
        }
        public static IList<int> YearIntervals
        {
            get { return Enumerable.Range(1, 12).ToList(); }
        }
        public static IList<int> RepeatIntervals
        {
            // A fixed, non-contiguous set of choices rather than a range.
            get { return new[] { 1, 2, 3, 4, 5, 10, 30, 60 }; }
        }
        public ObservableCollection<string> NextFires { get; set; } = new ObservableCollection2<string>();
        private ScheduleEditorViewModel(
            IViewService viewService,
            ShowDialogParameter showDialogParameter, 
            RefreshJobViewModel job, 
            TriggerEditorViewModel triggerEditor,
            ScheduleEditorProfileSelectionViewModel profileSelector)
        {
            // IsCancel starts true so a dialog closed any way other than ApplyChanges reads as
            // cancelled.
            IsCancel = true;
            DialogParameter = showDialogParameter;
            // The title is copied so typing in the dialog does not rename the job until
            // ApplyChanges.
            Title = job.Title;
            Job = job;
            ViewService = viewService;
            TriggerEditor = triggerEditor;
            ProfileEditor = profileSelector;
        }
        public static ScheduleEditorViewModel Create(AtlasScheduler scheduler, ShowDialogParameter showDialogParameter, RefreshJobViewModel job)
        {
            // Both child editors share the scheduler's view service; the trigger editor starts
            // from the job's current trigger.
            var triggerEditor = new TriggerEditorViewModel(job.GetTrigger(), scheduler.ViewService);
            var profileSelector = ScheduleEditorProfileSelectionViewModel.Create(scheduler, job);
            return new ScheduleEditorViewModel(scheduler.ViewService, showDialogParameter, job, triggerEditor, profileSelector);
        }
        public override void Cleanup()
        {
            base.Cleanup();
            ProfileEditor.Cleanup();
            TriggerEditor.Cleanup();
        }
        public ScheduleEditorProfileSelectionViewModel ProfileEditor { get; set; }
        public TriggerEditorViewModel TriggerEditor { get; }
        public void ApplyChanges()
        {
            // Writes title, trigger and profile in that order, and only then clears IsCancel and
            // closes, so anything reacting to the close sees the accepted state. No validation
            // runs here; GetTitleError and ProfileEditor.GetError are separate checks.
            Job.Title = Title;
            TriggerEditor.ApplyChanges();
            ProfileEditor.ApplyChanges(Job);
            IsCancel = false;
            DialogParameter.Close();
        }
        private ShowDialogParameter DialogParameter { get; }
        public RefreshJobViewModel Job { get; }
        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Cancellation is set again before closing; an error from closing is shown
                        // rather than thrown out of the command.
                        IsCancel = true;
                        DialogParameter.Close();
                    }
                    catch (Exception exception)
                    {
                        ViewService.ShowError("Unexpected error when cancelling changes", exception);
                    }
                });
            }
        }
        public RelayCommand PreviewScheduleCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A default trigger is filled instead of the job's own, so previewing
                        // leaves the job unchanged. Clearing happens after BuildTrigger, so if
                        // building throws, the previous preview stays listed.
                        var trigger = Trigger.CreateDefault();
                        TriggerEditor.BuildTrigger(trigger);
                        NextFires.Clear();
                        // Take(10) bounds the enumeration to at most ten upcoming times, each
                        // shown in local time with the full date/time pattern "F".
                        NextFires.AddRange(trigger
                            .EnumerateNextFireTime()
                            .Take(10)
                            .Select(item => item.LocalDateTime.ToString("F")));
                        // An empty result is shown as a single placeholder line instead of an
                        // empty list.
                        if (!NextFires.Any())
                        {
                            NextFires.Add("No scheduled times");
                        }
                    }
                    catch (Exception exception)
                    {
                        ViewService.ShowError("Failed to preview scheduled times", exception);
                    }
                });
            }
        }
        public IViewService ViewService { get; }
        public bool IsCancel { get; private set; }
        public string this[string columnName]
        {
            get 
            {
                // Only Title is validated, and null for any other column means no error; the
                // comparison is ordinal and case-sensitive.
                if (string.Equals(columnName, "Title"))
                {
                    return GetTitleError();
                }
                return null;
            }
        }
        public string GetTitleError()
        {
            // Null and empty titles fail; a title of only spaces passes.
            if (!string.IsNullOrEmpty(Title))
            {
                return null;
            }
            return "Title cannot be empty";
        }
        string IDataErrorInfo.Error
        {
            // No object-level error is reported; validation is per property only.
            get { return null; }
        }
        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }
        /// <summary>
        /// Fluent builder for sample editors: each configuring property sets state and returns the
        /// same builder, so reads chain, for example
        /// ScheduleEditorViewModel.Sample.WizardStep1.TriggerError.NoRepeat.Editor. Each read of
        /// Sample starts a new builder.
        /// </summary>
        public class SampleBuilder
        {
            /// <summary>
            /// Used both as the tab index of the tabbed editor and as the index into the wizard's
            /// items.
            /// </summary>
            private int WizardStep;
            /// <summary>
            /// Returns the built editor, or the exception text in its place, so a failure shows as
            /// a string rather than throwing.
            /// </summary>
            public object TestSample
            {
                get
                {
                    try
                    {
                        return CreateJobEditor();
                    }
                    catch (Exception e)
                    {
                        return e.ToString();
                    }
                }
            }
            private bool HasTriggerError { get; set; }
            private bool HasProfileError { get; set; }
            public ScheduleEditorViewModel JobEditor { get; set; }
            public Editors.TabbedScheduleEditorViewModel Editor
            {
                get 
                {
                    // JobEditor is passed as it stands, so NoRepeat or TriggerByDayOfYear has to
                    // be read earlier in the chain for it to be set.
                    var editor = new Editors.TabbedScheduleEditorViewModel(JobEditor, new SchedulerDocumentations()) { ActiveTabIndex = WizardStep };
                    BuildErrors(editor.ErrorInfo);
                    return editor;
                }
            }
            public Editors.NewScheduleWizardViewModel Wizard
            {
                get
                {
                    var editor = new Editors.NewScheduleWizardViewModel(JobEditor);
                    // WizardStep indexes Items directly, so it must stay within the wizard's step
                    // count; false leaves the wizard un-updated in the sample.
                    editor.Wizard.SetActive(editor.Wizard.Items[WizardStep], false);
                    // Both wizard steps get the same sample errors.
                    BuildErrors(editor.Step1.ErrorInfo);
                    BuildErrors(editor.Step2.ErrorInfo);
                    return editor;
                }
            }
            public SampleBuilder WizardStep0
            {
                get
                {
                    WizardStep = 0;
                    return this;
                }
            }
            public SampleBuilder WizardStep1
            {
                get
                {
                    WizardStep = 1;
                    return this;
                }
            }
            public SampleBuilder WizardStep2
            {
                get
                {
                    WizardStep = 2;
                    return this;
                }
            }
            public SampleBuilder TriggerError
            {
                get
                {
                    HasTriggerError = true;
                    return this;
                }
            }
            public SampleBuilder ProfileError
            {
                get
                {
                    HasProfileError = true;
                    return this;
                }
            }
            private bool IsRepeat { get; set; }
            private RepeatUntil RepeatUntil { get; set; }
            public SampleBuilder Forever
            {
                get
                {
                    RepeatUntil = RepeatUntil.Forever;
                    return this;
                }
            }
            public SampleBuilder RepeatUntilCount
            {
                get
                {
                    RepeatUntil = RepeatUntil.Count;
                    // The sample count is fixed at ten.
                    RepeatCount = 10;
                    return this;
                }
            }
            public SampleBuilder RepeatUntilDate
            {
                get
                {
                    RepeatUntil = RepeatUntil.EndDate;
                    // The end date is one month after the moment this property is read.
                    EndDate = DateTime.Now.AddMonths(1);
                    return this;
                }
            }
            private int RepeatCount { get; set; }
            private DateTime EndDate { get; set; }
            public SampleBuilder NoRepeat
            {
                get
                {
                    return Handle(() =>
                    {
                        // NoRepeat and TriggerByDayOfYear both build the same sample editor and
                        // store it as JobEditor.
                        var editor = CreateJobEditor();
                        JobEditor = editor;
                        return this;
                    });
                }
            }
            public SampleBuilder TriggerByDayOfYear
            {
                get
                {
                    return Handle(() =>
                    {
                        var editor = CreateJobEditor();
                        JobEditor = editor;
                        return this;
                    });
                }
            }

            private ScheduleEditorViewModel CreateJobEditor()
            {
                try
                {
                    var profile = RunProfileViewModel.Sample;
                    // Loads a job titled "My Refresh group" for the sample profile, then adds
                    // Tuesday and Saturday to its trigger's days so the trigger editor opens with
                    // them.
                    var job = RefreshJobViewModel.Load(null, new RefreshJob(profile.Profile) { Title="My Refresh group"}, profile);
                    job.GetTrigger().DaysOfWeek.Add(DayOfWeek.Tuesday);
                    job.GetTrigger().DaysOfWeek.Add(DayOfWeek.Saturday);
                    var editor = ScheduleEditorViewModel.Create(AtlasScheduler.Sample, null, job);
                    // Fills ten preview lines, one per day starting today, so the sample shows a
                    // schedule without running PreviewScheduleCommand.
                    editor.NextFires.AddRange(Enumerable.Range(0, 10).Select(i => DateTime.Now.AddDays(i).ToString("F")).ToList());
                    return editor;
                }
                catch (Exception e)
                {
                    // Rethrown as a plain Exception whose message is the full text of the
                    // original, including its stack trace.
                    throw new Exception(e.ToString());
                }
            }
            private void BuildErrors(ErrorInfoViewModel error)
            {
                // Flags map to fixed messages: both set gives two entries, and neither gives an
                // empty list, which SetErrors receives as is.
                var items = new List<string>();
                if (HasTriggerError)
                {
                    items.Add("Trigger error message");
                }
                if (HasProfileError)
                {
                    items.Add("Profile error message");
                }
                error.SetErrors(items);
            }
            /// <summary>
            /// Same wrapping as CreateJobEditor, used by the chained builder steps.
            /// </summary>
            private T Handle<T>(Func<T> action)
            {
                try
                {
                    return action();
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }
    }
}
