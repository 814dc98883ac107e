using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClosedXML.Excel;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.Reporter;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using Quartz;
using Quartz.Impl;
using Xunit;

namespace Scheduler.Tests
{
    /// <summary>
    /// A job's trigger, built by the job's own Trigger (AtlasTriggerBuilder), fires in Quartz set up
    /// as AtlasScheduler sets it up, and the run refreshes the job's workbook and writes its log;
    /// the job, its log and profile are then saved to scheduler.xml and loaded back by SchedulerIO.
    /// AtlasScheduler itself (and QuartzRefreshJob's call into it) can't be made under Mono: its
    /// constructor and RefreshJobViewModel's use WPF's BindingOperations. The fired job here does
    /// what AtlasScheduler.ProcessSingleWorkbook does for each workbook.
    /// </summary>
    [Collection("Client service")]
    public class ScheduleTests : IDisposable
    {
        /// <summary>
        /// Quartz creates RefreshWorkbooksJob itself, so the job reaches the test's client, job and
        /// output path through these statics.
        /// </summary>
        private static ClientServiceFixture Fixture;
        private static RefreshJob Job;
        private static string Output;
        /// <summary>
        /// One completion source for the class. Only one test sets and awaits it.
        /// </summary>
        private static readonly TaskCompletionSource<bool> Ran = new TaskCompletionSource<bool>();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "atlas-schedule-" + Guid.NewGuid().ToString("N"));

        public ScheduleTests(ClientServiceFixture fixture)
        {
            Fixture = fixture;
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Quartz won't run two instances of this job key at once, so two fires can't write the
        /// output file together.
        /// </summary>
        [DisallowConcurrentExecution]
        public class RefreshWorkbooksJob : IJob
        {
            public Task Execute(IJobExecutionContext context)
            {
                foreach (var entry in Job.Workbooks)
                {
                    using (var run = new RunWorkbook(Fixture.Client, entry, new SchedulerIO().CreateTempFile))
                    {
                        run.Run(Job.Profile, CancellationToken.None, (profile, fileName) => Output);
                    }
                }
                // TrySetResult, so a further fire does not throw on a completion source that is
                // already set.
                Ran.TrySetResult(true);
                return Task.CompletedTask;
            }
        }

        private string MakeWorkbook()
        {
            var file = Path.Combine(_folder, "Customer.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Balance");
                sheet.Cell("A1").Value = "C-200";
                sheet.Cell("B1").FormulaA1 = $"Atlas6(\"{ClientServiceFixture.Connection}\",\"T.[CustTrans]\",\"\",\"Sum(AmountMST)\",\"[C0]\",\"\",\"AccountNum\",A1)";
                workbook.SaveAs(file);
            }
            return file;
        }

        [Fact]
        public async Task ATriggeredJobRefreshesItsWorkbookAndItsLogIsSaved()
        {
            Output = Path.Combine(_folder, "Output", "Customer.xlsx");
            var profile = new RunProfile { Title = "Calculate", IsCalculateWorkbook = true };
            Job = new RefreshJob(profile) { Title = "Every second" };
            // The start is one second ahead and the repeat count is 0, so the trigger fires
            // exactly once after the scheduler starts.
            Job.Trigger = new Trigger(IntervalUnit.Second, 1).SetStartDate(DateTimeOffset.Now.AddSeconds(1)).SetRepeatCount(0);
            Job.Workbooks.Add(new WorkbookEntry(MakeWorkbook()));

            // Quartz treats a fire late by up to 1000 ms as on time rather than as a misfire. The
            // instance name keeps this scheduler apart from others in the process.
            var factory = new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = "SchedulerTests", ["quartz.jobStore.misfireThreshold"] = "1000" });
            var quartz = await factory.GetScheduler();
            try
            {
                await quartz.ScheduleJob(JobBuilder.Create<RefreshWorkbooksJob>().WithIdentity(Job.Id).Build(), Job.Trigger.BuildTrigger(Job.Id, DateTimeOffset.Now));
                await quartz.Start();
                // Waits at most 30 seconds. WhenAny returns the delay task if the job never ran.
                Assert.True(await Task.WhenAny(Ran.Task, Task.Delay(30000)) == Ran.Task, "the trigger did not fire");
            }
            finally
            {
                // Shutdown(true) waits for a running job to finish, so the output and log are
                // complete before they are read.
                await quartz.Shutdown(true);
            }

            using (var workbook = new XLWorkbook(Output))
            {
                // 420 is the service's AmountMST sum for C-200.
                Assert.Equal(420.0, workbook.Worksheet("Balance").Cell("B1").CachedValue.GetNumber());
            }
            var log = Job.Workbooks[0].Logs.Single();
            Assert.Equal(Output, log.OutputFileName);
            Assert.False(log.HasError());

            var io = new SchedulerIO();
            var settings = new SchedulerSettings();
            settings.Profiles.Add(profile);
            settings.ProfileIds.Add(profile.Id);
            settings.ScheduleJobs.Add(Job);
            io.SaveSchedulerSettings(settings);

            var loaded = io.LoadSchedulerSettings().ScheduleJobs.Single(job => job.Id == Job.Id);
            Assert.Equal("Every second", loaded.Title);
            Assert.Equal(IntervalUnit.Second, loaded.Trigger.Unit);
            Assert.Equal("Calculate", loaded.Profile.Title);
            // The log's output path must survive the save and load along with the job.
            Assert.Equal(Output, loaded.Workbooks.Single().Logs.Single().OutputFileName);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }
}
