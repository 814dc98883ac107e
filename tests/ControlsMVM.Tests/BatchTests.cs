/*
 * Runs a three-step batch through BatchRunner against the AX fixture: set the Status text, upload
 * customers split by customer group, then set Status again. CustomerUploads supplies the upload
 * query and a controller that feeds the given column values and records text written to controls.
 * It also reads back saved customers by account prefix. The tests cover a full run, a failed split
 * group followed by Skip, and a split column that is removed after the batch is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Batch.Runtime;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// A batch task as the batch runtime page runs it (BatchRuntimeViewModel, a WPF view model):
    /// BatchRunner steps through the statements with the add-in's BatchExecution over the controller.
    /// </summary>
    public class BatchTests : IClassFixture<AxClientFixture>, IDisposable
    {
        private readonly CustomerUploads _uploads;

        /// <summary>
        /// xUnit makes a new instance of this class for each test. Each test therefore gets its own
        /// CustomerUploads over the shared fixture, and Dispose releases it afterwards.
        /// </summary>
        public BatchTests(AxClientFixture ax)
        {
            _uploads = new CustomerUploads(ax);
        }

        public void Dispose()
        {
            _uploads.Dispose();
        }

        /// <summary>
        /// Upload hands back the group field through out. Its key becomes SplitByColumnFieldKey, so
        /// the upload runs once per group value. The statement order matters, because the tests
        /// read Statements[2] as the final SetText step.
        /// </summary>
        private static BatchTask MonthEnd(out UploadStatement upload)
        {
            var task = new BatchTask { Title = "Month end" };
            FieldOutputField group;
            upload = new UploadStatement(CustomerUploads.Upload(out group)) { Title = "Customers" };
            upload.SplitByColumnFieldKey = group.Key;
            task.Statements.Add(new SetTextStatement { ControlName = "Status", Text = "Uploading" });
            task.Statements.Add(upload);
            task.Statements.Add(new SetTextStatement { ControlName = "Status", Text = "Done" });
            return task;
        }

        [Fact]
        public async Task ABatchSplitsItsUploadByGroupAndRunsEveryStep()
        {
            var written = new Dictionary<string, string>();
            AtlasController atlas = _uploads.Controller(new Dictionary<string, object[]>
            {
                ["AccountNum"] = new object[] { "BT-1", "BT-2", "BT-3" },
                ["Name"] = new object[] { "Batch one", "Batch two", "Batch three" },
                ["CustGroup"] = new object[] { "WHS", "RET", "WHS" },
                ["CreditMax"] = new object[] { "10", "20", "30" }
            }, written);
            UploadStatement upload;
            BatchTask task = MonthEnd(out upload);

            await new BatchRunner(task, new BatchExecution(atlas)).Run();

            Assert.Equal("Done", written["Status"]);
            Assert.All(task.GetAllStatements(), s => Assert.Equal(ExecutionState.Success, s.Status.State));
            // The split makes child uploads titled "(group) Customers". WHS holds BT-1 and BT-3,
            // so it inserts 2; RET holds BT-2, so it inserts 1.
            Assert.Equal(new[] { "(WHS) Customers 2", "(RET) Customers 1" },
                upload.Statements.OfType<UploadStatement>().Select(s => s.Title + " " + s.Status.UploadStatus.InsertedRecords));
            Assert.Equal(new[] { "BT-1 WHS 10", "BT-2 RET 20", "BT-3 WHS 30" }, _uploads.Customers("BT-"));
        }

        [Fact]
        public async Task AFailedUploadStopsTheBatchAndSkipGoesOnWithTheNextStep()
        {
            var written = new Dictionary<string, string>();
            AtlasController atlas = _uploads.Controller(new Dictionary<string, object[]>
            {
                ["AccountNum"] = new object[] { "BF-1", "BF-2" },
                ["Name"] = new object[] { "Fine", "Unknown group" },
                ["CustGroup"] = new object[] { "WHS", "NOPE" },
                ["CreditMax"] = new object[] { "10", "20" }
            }, written);
            UploadStatement upload;
            BatchTask task = MonthEnd(out upload);
            var runner = new BatchRunner(task, new BatchExecution(atlas));

            await runner.Run();

            // The batch stops at the failed upload: Status still reads "Uploading" and the last
            // step is still Ready.
            Assert.Equal("Uploading", written["Status"]);
            Assert.Equal(ExecutionState.Error, upload.Status.State);
            // Only the NOPE group's child fails. The WHS child still saves BF-1, as the final
            // check shows.
            UploadStatement failed = upload.Statements.OfType<UploadStatement>().Single(s => s.Status.State == ExecutionState.Error);
            Assert.Equal("(NOPE) Customers", failed.Title);
            Assert.NotEmpty(failed.Status.ErrorMessages);
            Assert.Equal(ExecutionState.Ready, task.Statements[2].Status.State);

            // Skip marks the failed upload Skipped and goes on to the next step, which writes
            // "Done".
            await runner.Skip();

            Assert.Equal("Done", written["Status"]);
            Assert.Equal(ExecutionState.Skipped, upload.Status.State);
            Assert.Equal(new[] { "BF-1 WHS 10" }, _uploads.Customers("BF-"));
        }

        [Fact]
        public async Task ABatchWhoseUploadNoLongerHasItsSplitColumnStopsAtTheUpload()
        {
            var written = new Dictionary<string, string>();
            // These rows have no CustGroup column.
            AtlasController atlas = _uploads.Controller(new Dictionary<string, object[]>
            {
                ["AccountNum"] = new object[] { "BS-1" },
                ["Name"] = new object[] { "No group column" },
                ["CreditMax"] = new object[] { "10" }
            }, written);
            UploadStatement upload;
            BatchTask task = MonthEnd(out upload);
            // The group field is taken out of the upload after the batch was split by it.
            UploadTemplate template = upload.UploadQuery.UploadTemplates[0];
            // The output field and its column at index 2 are taken out after MonthEnd set the
            // split key. The split then names a field the upload no longer has.
            template.Query.DataSourcesList[0].OutputFields.Remove(template.Columns[2].FieldKey);
            template.Columns.RemoveAt(2);

            await new BatchRunner(task, new BatchExecution(atlas)).Run();

            // The upload fails as a whole with error messages, and the batch halts before its last
            // step.
            Assert.Equal(ExecutionState.Error, upload.Status.State);
            Assert.NotEmpty(upload.Status.ErrorMessages);
            Assert.Equal("Uploading", written["Status"]);
            Assert.Equal(ExecutionState.Ready, task.Statements[2].Status.State);
        }
    }
}
