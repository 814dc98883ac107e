/*
 * Runs batch tasks the way the document does. A batch is designed from the host's action factory,
 * saved as XML through BatchXmlSerializer, read back and run, and its uploads go to the shared
 * Server's client. The private Host keeps templates and batch XML in in-memory dictionaries and
 * carries out the "Inserts" action by writing a named workbook cell. The other two tests check
 * that a split column absent from the template leaves a single upload task, and that a stored
 * batch whose data holds a foreign type does not load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyriRen.Atlas40.AIBase.BatchTasks;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddIn40.Tests
{
    /// <summary>
    /// A batch task designed, saved into the document and run as the add-in does (AddInBase.CommandHandlers.cs):
    /// 018's batch model, 013's action factory and patterns, stored through BatchXmlSerializer.
    /// The add-in is the batch's IBatchAddIn but can't load without WPF, so a small host double
    /// keeps the document's templates and batches and uploads through the client service.
    /// </summary>
    public class BatchTests : IClassFixture<Server>
    {
        private readonly Server _server;

        public BatchTests(Server server)
        {
            _server = server;
        }

        [Fact]
        public void ASavedBatchSetsTheGroupCellAndThenUploadsTheSheetRows()
        {
            // Each row has an account, a name, an empty group cell and a fourth value. The
            // expected customers show the group taken from the named cell.
            Workbook workbook = UploadTests.Sheet(new object[,]
            {
                { "4001", "Hotel Hardware", "", "100" },
                { "4002", "India Imports", "", "200" }
            });
            // The group column reads one cell, which the batch's first task fills in.
            workbook.Names.Add("UploadCustGroup", workbook.Application.get_Range("F1"));
            var host = new Host(_server, workbook);
            Query template = UploadTests.CustTableTemplate();
            host.SaveTemplateInDocument(template);

            var design = new BatchTask("Month end");
            // Single throws unless the factory offers exactly one action named "Inserts", which is
            // the one Host registers.
            var insert = new ActionTask(host.GetActionTaskFactory().GetSupportedTasks().Single(action => action.ActionName == "Inserts"));
            insert.VariableValues["Name"] = "UploadCustGroup";
            insert.VariableValues["Value"] = "20";
            // Inserts is added before the upload, so F1 already holds "20" when the upload reads
            // the group column.
            design.AddSubTask(insert);
            design.AddSubTask(new UploadTask(template));
            design.SaveBatchTaskIntoDocument(host);

            // The run uses the batch deserialized from the stored XML, not the designed object, so
            // the round trip through the serializer is part of the test.
            BatchTask batch = host.GetBatchTasksInDocument().Single();
            bool success = batch.RunBatchTask(BatchRunTaskParameter.Create(batch, host));

            // The failure message joins each subtask's title and status message, so it shows which
            // task failed and why.
            Assert.True(success, string.Join("; ", batch.SubTasks.Select(task => task.Title + ": " + task.TaskStatus.StatusMessage)));
            Assert.Equal(new[] { TaskStatus.Success, TaskStatus.Success }, batch.SubTasks.Select(task => task.TaskStatus.TaskStatus).ToArray());
            // The cast requires the upload subtask's status to be an UploadTaskStatusInfo; the
            // count is the two sheet rows.
            Assert.Equal(2, ((UploadTaskStatusInfo)batch.SubTasks[1].TaskStatus).InsertedRecords);
            Assert.Equal(new[] { "4001|Hotel Hardware|20|100", "4002|India Imports|20|200" }, UploadTests.Customers(_server.Client, "400"));
        }

        [Fact]
        public void ASplitColumnMissingFromTheTemplateLeavesTheUploadAsOneTask()
        {
            Query template = UploadTests.CustTableTemplate();
            // CustTable.Region is not among the template's columns.
            var task = new UploadTask(template) { SplitByColumn = "CustTable.Region" };
            var data = new List<QueryResult> { new QueryResultImpl(template) };
            var split = new List<UploadTask>();

            Assert.True(UploadTaskSplitter.Create(task, template, data, split).SplitTask());
            // Assert.Same requires the single resulting task to hold the very list passed in, not
            // a copy of it.
            Assert.Same(data, Assert.Single(split).UploadData);
        }

        [Fact]
        public void ABatchWhoseDataNamesAForeignTypeIsNotRead()
        {
            Query template = UploadTests.CustTableTemplate();
            // A System.Version is put into a field value; the export still succeeds, and loading
            // returns null instead of throwing.
            template.Columns[0].Fields[0].Value = new System.Version(1, 0);
            var design = new BatchTask("Foreign");
            design.AddSubTask(new UploadTask(template));
            var parameter = new TaskParameter();
            var stream = new MemoryStream();
            Assert.True(design.ExportToStream(stream, parameter));
            // The stream is rewound so that loading reads from the start of what was exported.
            stream.Position = 0;

            Assert.Null(BatchTask.LoadFromStream(stream, parameter));
        }

        /// <summary>
        /// The document host: templates and batch XML kept as the workbook's parts would keep them,
        /// the add-in's "Inserts" action (a value into a named cell), uploads as AddInBase.UploadData.
        /// </summary>
        private sealed class Host : IBatchAddIn
        {
            private readonly Server _server;
            private readonly Workbook _workbook;
            /// <summary>
            /// Keyed by ReportTitle, so saving a template with the same title replaces the earlier
            /// one.
            /// </summary>
            private readonly Dictionary<string, Query> _templates = new Dictionary<string, Query>();
            /// <summary>
            /// Batch XML keyed by the serializer's match pattern; saving with the same pattern
            /// replaces, and DeleteBatchTaskInDocument removes by that same pattern.
            /// </summary>
            private readonly Dictionary<string, string> _batches = new Dictionary<string, string>();
            private readonly ActionTaskFactory _actionTaskFactory = new ActionTaskFactory();
            private readonly ActionTaskPatterns _taskPatternActions = new ActionTaskPatterns();

            public Host(Server server, Workbook workbook)
            {
                _server = server;
                _workbook = workbook;
                // Registers the one action this host supports, with its Name and Value variables;
                // the label ids are passed as they stand.
                _actionTaskFactory.AddSupportedAction(new ActionTaskTemplate("Inserts", "@LBL163", "@LBL216",
                    new ActionVariable("Name", "@LBL188") { Label = "@LBL188" }, new ActionVariable("Value", "@LBL67") { Label = "@LBL67" }));
                _taskPatternActions.AddPatternAction("Inserts", task =>
                {
                    // Single throws if no workbook name, or more than one, matches the task's Name
                    // variable. The cell receives the Value variable as a string.
                    _workbook.Names.Cast<Name>().Single(name => name.Name == task.VariableValues["Name"]).RefersToRange.Value2 = task.VariableValues["Value"];
                    return true;
                });
            }

            public bool IsRunningBatch { get; set; }

            public Query GetTemplateInDocument(string name)
            {
                Query template;
                // An unknown name gives null rather than an exception.
                return _templates.TryGetValue(name, out template) ? template : null;
            }

            public void SaveTemplateInDocument(Query template)
            {
                _templates[template.ReportTitle] = template;
            }

            public List<Query> GetTemplatesInDocument()
            {
                return _templates.Values.ToList();
            }

            public bool UploadData(Query template, List<TransactionLog> logs, List<QueryResult> dataList, bool isSaveTemplateInDocument)
            {
                return SheetUpload.UploadData(_server.Client, _workbook, template, logs, dataList);
            }

            public void SaveBatchTask(BatchTask task)
            {
                var serializer = BatchXmlSerializer.Create(task, new TaskParameter { AddIn = this });
                _batches[serializer.GetMatchPattern()] = serializer.ToString();
            }

            public List<BatchTask> GetBatchTasksInDocument()
            {
                // Every stored XML is deserialized anew, and nulls are dropped, so a batch that
                // fails to load is left out of the list rather than raising an error.
                return _batches.Values.Select(xml => BatchXmlSerializer.Deserialize(xml, new TaskParameter { AddIn = this })).Where(task => task != null).ToList();
            }

            public void DeleteBatchTaskInDocument(BatchTask task)
            {
                _batches.Remove(BatchXmlSerializer.GetMatchPattern(task));
            }

            public bool RunActionTask(ActionTask actionTask)
            {
                return _taskPatternActions.RunActionTask(actionTask, null);
            }

            public IActionTaskFactory GetActionTaskFactory()
            {
                return _actionTaskFactory;
            }

            public bool SplitUploadTask(UploadTask uploadTask, List<UploadTask> splitUploadTasks)
            {
                return false;
            }
        }
    }
}
