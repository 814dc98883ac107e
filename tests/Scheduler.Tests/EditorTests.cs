/*
 * Exercises the scheduler's editing components without the WPF editor. IntervalComponent loads a
 * trigger, takes a new interval, validates it and writes it back. The edited trigger and profile
 * go into a SchedulerSettings that SchedulerIO saves and loads again, and the loaded objects are
 * checked. Further tests cover a zero interval, the single-day selector, and a job whose title
 * contains a slash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM;
using CyriRen.Atlas6.Scheduler.MVM.MVM.TriggerEditor.Components;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using Quartz;
using Xunit;

namespace Scheduler.Tests
{
    /// <summary>
    /// The profile editor and the trigger editor's interval component on a new schedule, saved to
    /// scheduler.xml by SchedulerIO and loaded back. TriggerEditorViewModel itself can't be made
    /// under Mono: its shared component raises changes of WPF Visibility properties (PresentationCore).
    /// </summary>
    public class EditorTests
    {
        [Fact]
        public void EditedScheduleIsSavedAndLoadedBack()
        {
            // Starts as a daily trigger (interval 1) that repeats forever. The component then
            // edits it in order: LoadTrigger, a new Interval of 3, GetError, and BuildTrigger. The
            // loaded interval of 3 below shows that BuildTrigger wrote the edit back.
            var trigger = new Trigger(IntervalUnit.Day, 1).SetStartDate(new DateTimeOffset(2026, 1, 5, 6, 30, 0, TimeSpan.Zero)).RepeatForever();
            var interval = new IntervalComponent();
            interval.LoadTrigger(trigger);
            interval.Interval = 3;
            // A null from GetError means the value passes validation; compare the zero-interval
            // test, where the same call returns "Invalid interval".
            Assert.Null(interval.GetError());
            interval.BuildTrigger(trigger);

            var profileEditor = new RunProfileViewModel { Title = "Monthly pack", IsRefreshAtlas = true, IsRemoveAtlas = true };
            var job = new RefreshJob(profileEditor.Profile) { Title = "Every third day", Trigger = trigger };

            var io = new SchedulerIO();
            var settings = new SchedulerSettings();
            settings.Profiles.Add(profileEditor.Profile);
            // Both the profile and its id are registered in the settings before saving.
            settings.ProfileIds.Add(profileEditor.Profile.Id);
            settings.ScheduleJobs.Add(job);
            io.SaveSchedulerSettings(settings);

            var loaded = io.LoadSchedulerSettings();
            var loadedJob = loaded.ScheduleJobs.Single(j => j.Id == job.Id);
            Assert.Equal(3, loadedJob.Trigger.Interval);
            Assert.Equal(IntervalUnit.Day, loadedJob.Trigger.Unit);
            Assert.Equal(RepeatUntil.Forever, loadedJob.Trigger.RepeatUntil);
            // The loaded job's Profile must be the very instance GetProfileById returns, not a
            // separate copy with the same values.
            Assert.Same(loaded.GetProfileById(profileEditor.Id), loadedJob.Profile);
            Assert.True(loadedJob.Profile.IsRemoveAtlas);
            Assert.Equal("Monthly pack", loadedJob.Profile.Title);

            // A fresh component loading the saved trigger must read back 3, so the edit survives
            // the save and load as the editor sees it.
            var reopened = new IntervalComponent();
            reopened.LoadTrigger(loadedJob.Trigger);
            Assert.Equal(3, reopened.Interval);
        }

        [Fact]
        public void TheTriggerEditorRejectsAZeroInterval()
        {
            var interval = new IntervalComponent();
            interval.LoadTrigger(new Trigger(IntervalUnit.Hour, 2).RepeatForever());

            // Setting zero does not throw; the value is only reported as invalid through GetError.
            interval.Interval = 0;

            Assert.Equal("Invalid interval", interval.GetError());
        }

        [Fact]
        public void TheSingleDayEditorTicksTheLoadedDay()
        {
            var days = new DayOfWeekSingleSelectionComponent();

            // A weekly trigger with only Wednesday in DaysOfWeek, so exactly one entry of
            // DayOfWeekList should end up selected.
            days.LoadTrigger(new Trigger(IntervalUnit.Week, 1) { DaysOfWeek = new List<DayOfWeek> { DayOfWeek.Wednesday } });

            Assert.Equal(DayOfWeek.Wednesday, days.DayOfWeekList.Single(day => day.IsSelected).Value);
        }

        [Fact]
        public void AJobWhoseTitleHasASlashIsSavedWithItsLog()
        {
            var profile = new RunProfile { Title = "Daily" };
            // The slash in the title is the case under test. The job's single workbook log must
            // still be there after the save and load.
            var job = new RefreshJob(profile) { Title = "Sales/Daily" };
            var workbook = new WorkbookEntry("/data/Sales.xlsx");
            workbook.Logs.Add(new WorkbookLog(workbook.OriginalFile) { JobId = job.Id });
            job.Workbooks.Add(workbook);

            var io = new SchedulerIO();
            var settings = new SchedulerSettings();
            settings.Profiles.Add(profile);
            settings.ProfileIds.Add(profile.Id);
            settings.ScheduleJobs.Add(job);
            io.SaveSchedulerSettings(settings);

            var loadedJob = io.LoadSchedulerSettings().ScheduleJobs.Single(j => j.Id == job.Id);
            Assert.Single(loadedJob.Workbooks.Single().Logs);
        }
    }
}
