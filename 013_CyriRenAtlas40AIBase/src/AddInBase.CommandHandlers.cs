/*
 * Opens the add-in's task panes and stores its batch tasks and queries in the workbook's custom
 * XML parts. Most Show methods build a pane control, fill its data source list with
 * GenerateDataSources(false) and pass it to ShowDesignerTaskPane; the cache, documentation,
 * lookup, snapshot and batch handlers log any error and show it in a warning box. A batch task is
 * saved by deleting the part that matches its pattern and then adding its serialized XML.
 * GetBatchTasksInDocument reads back every part rooted at AtlasBatch, and the template-deletion
 * helpers remove a task from each batch that holds it, save the batch again and offer to delete
 * batches left empty. A query is stored as an Atlas/Query element that holds the base64 of the
 * binary-serialized Query, with type and id attributes and Output/OutputObject names; Xml2Query
 * turns that XML back into a Query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.ServiceModel;
using Microsoft.Office.Tools;
using CyriRen.Atlas40;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF;
using CyriRen.Atlas40.AtlasCommon.Type;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Excel;
using System.Reflection;

using CyriRen.Atlas40.AtlasClientServiceAppShared;



namespace CyriRen.Atlas40.AIBase
{
    public abstract partial class AddInBase : Microsoft.Office.Tools.AddInBase, AtlasCommonClient.BatchUpload.IBatchAddIn
    {
        #region ICmdShowLabelHandler Members
        /// <summary>
        /// Label properties dialog show function
        /// </summary>
        /// <summary xml:lang="ja-jp">
        /// プロパティダイアログ表示 ※個別処理
        /// </summary>
        public void ShowLabelFormula()
        {
            // The label and property handlers all use the same label control and differ only in
            // the pane or path opened at the end. The data sources are set before the pane is
            // shown. These four handlers have no try/catch, so their exceptions reach the caller.
            AtlasUserControlLabel labelProps = NewLabelProperties();
            labelProps.DataSourceList = GenerateDataSources(false);
            ShowDesignerTaskPane(labelProps, false);
            labelProps.ShowLabelPane();

        }
        /// <summary>
        /// Same steps as ShowLabelFormula, but the control opens on the path of the given query
        /// instead of the label pane.
        /// </summary>
        public void ShowLabelPath(Query query)
        {
            AtlasUserControlLabel labelProps = NewLabelProperties();
            labelProps.DataSourceList = GenerateDataSources(false);
            ShowDesignerTaskPane(labelProps, false);
            labelProps.ShowLabelPath(query);

        }
        /// <summary>
        /// Property properties dialog show function
        /// </summary>
        /// <summary xml:lang="ja-jp">
        /// プロパティプロパティダイアログ表示 ※個別処理
        /// </summary>
        public void ShowPropertyFormula()
        {
            AtlasUserControlLabel labelProps = NewLabelProperties();
            labelProps.DataSourceList = GenerateDataSources(false);
            ShowDesignerTaskPane(labelProps, false);
            labelProps.ShowPropertyPane();
        }
        public void ShowPropertyPath(Query query)
        {
            AtlasUserControlLabel labelProps = NewLabelProperties();
            labelProps.DataSourceList = GenerateDataSources(false);
            ShowDesignerTaskPane(labelProps, false);
            labelProps.ShowPropertyPath(query);
        }
        #endregion

        #region ICmdShowCacheAndDatastoreHandler Members

        /// <summary>
        /// Cache properties dialog show function
        /// </summary>
        /// <summary xml:lang="ja-jp">
        /// キャッシュ設定プロパティ表示 ※個別処理
        /// </summary>
        public void ShowCacheFormula()
        {
            // The wait cursor is set before the work and reset to the arrow after it. The catch
            // does not rethrow, so the reset runs both on success and after a handled failure.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                AtlasUserControlCacheFormula cacheProps = NewCacheFormula();
                cacheProps.DataSourceList = GenerateDataSources(false);

                ShowDesignerTaskPane(cacheProps, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// This overload passes the query, not the false flag, to ShowDesignerTaskPane.
        /// </summary>
        public void ShowCacheFormula(Query query)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                AtlasUserControlCacheFormula cacheProps = NewCacheFormula();
                cacheProps.DataSourceList = GenerateDataSources(false);
                ShowDesignerTaskPane(cacheProps, query);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Cursor.Current = Cursors.Arrow;
        }
        #endregion

        #region ICmdShowDocumentationHandler Members

        public void ShowDocumentation()
        {

            try
            {
                // The documentation pane is hosted in the navigator pane (NavigatorHost,
                // NavigatorElementHost, NavCtp) through ShowTaskPaneRobust, not in the designer
                // pane, and the cursor is not changed.
                AtlasUserControlBaseDocumentation documentationProps = NewDocumentation();

                ShowTaskPaneRobust(NavigatorHost, NavigatorElementHost, NavCtp, documentationProps, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }


        #endregion

        #region ICmdShowDataviewProperties Members

        /// <summary>
        /// データビュープロパティダイアログ表示 ※個別処理
        /// </summary>
        public void ShowLookupDesign()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                AtlasUserControlLookupDesign dataviewProps = NewLookupDesign();
                dataviewProps.DataSourceList = GenerateDataSources(false);
                ShowDesignerTaskPane(dataviewProps, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// Same steps as ShowLookupDesign, but the pane is shown for the given query.
        /// </summary>
        public void ShowLookupDesign(Query query)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                AtlasUserControlLookupDesign dataviewProps = NewLookupDesign();
                dataviewProps.DataSourceList = GenerateDataSources(false);
                ShowDesignerTaskPane(dataviewProps, query);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Cursor.Current = Cursors.Arrow;
        }
        #endregion

        #region ICmdShowLookup Members

        public void ShowLookupDataview()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                AtlasUserControlDataviewLookup lookupProps = NewLookupDataview();
                lookupProps.DataSourceList = GenerateDataSources(false);
                ShowDesignerTaskPane(lookupProps, false);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            Cursor.Current = Cursors.Arrow;
        }

        public void ShowLookupDataview(Query query)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                AtlasUserControlDataviewLookup lookupProps = NewLookupDataview();
                // The order is: set the data sources, refresh the control with the query through
                // its AtlasUserControlBaseRunTime base, then show the pane.
                lookupProps.DataSourceList = GenerateDataSources(false);
                ((AtlasUserControlBaseRunTime)lookupProps).RefreshControl(query);
                ShowDesignerTaskPane(lookupProps, query);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Cursor.Current = Cursors.Arrow;
        }

        public void ShowSnapshotDataview(Query query)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Refreshes with the query like the lookup overload, but passes true to
                // ShowDesignerTaskPane instead of the query.
                AtlasUserControlSnapshotDataview lookupProps = NewSnapshotDataview();
                lookupProps.DataSourceList = GenerateDataSources(false);
                ((AtlasUserControlBaseRunTime)lookupProps).RefreshControl(query);
                ShowDesignerTaskPane(lookupProps, true);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Cursor.Current = Cursors.Arrow;
        }
        #endregion

        #region ICmdShowBatchUpload Members

        public void ShowBatchRuntime()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The runtime pane gets the current add-in state and this add-in. Both batch panes
                // are given GetXYLocation, UserSettings and RefEditSelection before they are
                // shown.
                AtlasUserControlBaseBatchRuntime taskPane = new AtlasUserControlBaseBatchRuntime(CurrentAIState(), this);
                taskPane.getXY = GetXYLocation;
                taskPane.UserSettings = UserSettings;
                taskPane.RefEdit = RefEditSelection;
                ShowDesignerTaskPane(taskPane, false);

            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Cursor.Current = Cursors.Arrow;
        }

        public void ShowBatchDesigner()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The designer gets _actionTaskFactory, the same factory that GetActionTaskFactory
                // returns.
                AtlasUserControlBaseBatchDesigner taskPane = new AtlasUserControlBaseBatchDesigner(this, _actionTaskFactory);
                taskPane.getXY = GetXYLocation;
                taskPane.UserSettings = UserSettings;
                taskPane.RefEdit = RefEditSelection;
                ShowDesignerTaskPane(taskPane, false);

            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show(ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Cursor.Current = Cursors.Arrow;
        }
        #endregion

        #region ICmdGetAot Members
        public string GetAotObject(String aotIdentifier, String aotType)
        {
            return string.Empty;
        }

        public string GetAotMenuObject(String aotIdentifier, String aotType, String aotItemSubType)
        {
            return string.Empty;
        }

        public XmlDocument GetApplicationObjectTreeList(string type, string menu)
        {
            string aot = string.Empty;
            XmlDocument aotListDoc = new XmlDocument();
            if (!string.IsNullOrEmpty(aot))
            {
                aotListDoc.LoadXml(aot);
            }
            return aotListDoc;
        }
        #endregion
        #region Saving Pattern Management

        /// <summary>
        /// Get QueryType from xml
        /// </summary>
        protected QueryType GetQueryType(XmlDocument xml)
        {
            // Reads the type attribute of the first Query element anywhere in the document and
            // parses it case-insensitively, so "report" gives QueryType.Report. A missing Query
            // node or type attribute throws a NullReferenceException, and text that names no
            // member throws an ArgumentException.
            return (QueryType)Enum.Parse(typeof(QueryType), xml.SelectSingleNode("//Query/@type").InnerText, true);
        }

        //append Attribute
        protected XmlAttribute AttributeAppend(XmlDocument doc, XmlNode node, string attributeName)
        {
            // Returns the existing attribute if there is one, so calling this twice with "type"
            // still leaves one attribute, and callers can always set InnerText on the result.
            if (node.Attributes[attributeName] == null)
            {
                XmlAttribute at = doc.CreateAttribute(attributeName);
                node.Attributes.Append(at);
            }
            return node.Attributes[attributeName];
        }

        /// <summary>
        /// Replaces a stored part: the first part matching replacePattern is deleted, then xmlData
        /// is added as a new part. If the add throws, the old part is already gone and the
        /// exception reaches the caller.
        /// </summary>
        public void SaveXmlPart(string xmlData, string replacePattern)
        {
            //remove existing xml tag by pattern
            DeleteCustomXmlPart(replacePattern);

            //save as new one
            try
            {
                // Type.Missing fills the optional schema collection argument of
                // CustomXMLParts.Add.
                ActiveCustomXMLParts.Add(xmlData, System.Type.Missing);
            }
            catch
            {
                throw;
            }
        }

        protected void DeleteCustomXmlPart(string matchingPattern)
        {
            // A null or empty pattern deletes nothing. Otherwise only the single part returned by
            // FindCustomXMLPart is deleted, or none if no part matches.
            if (!String.IsNullOrEmpty(matchingPattern))
            {
                CustomXMLPart target = FindCustomXMLPart(matchingPattern, ActiveCustomXMLParts);
                if (target != null)
                {
                    try
                    {
                        target.Delete();
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
        }

        public void SaveBatchTask(AtlasCommonClient.BatchUpload.BatchTask task)
        {
            // The serializer gets a TaskParameter whose AddIn is this add-in. Its text form is the
            // XML to store, and its match pattern finds the stored copy that is replaced.
            var serializer = AtlasCommonClient.BatchUpload.BatchXmlSerializer.Create(task, new AtlasCommonClient.BatchUpload.TaskParameter() { AddIn = this });
            var newXml = ((Object)serializer).ToString();
            var matchPattern = serializer.GetMatchPattern();

            // Save failures are logged and shown here, not rethrown, so callers that loop over
            // several batches go on to the next one.
            try
            {
                SaveXmlPart(newXml, matchPattern);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                MessageBox.Show("Failed to save batch task: " + ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //get active BatchTasks in ThisWorkBook
        public List<AtlasCommonClient.BatchUpload.BatchTask> GetBatchTasksInDocument()
        {
            List<AtlasCommonClient.BatchUpload.BatchTask> batchTaskList = new List<AtlasCommonClient.BatchUpload.BatchTask>();
            // The result is never null; with no active parts it is an empty list.
            if (ActiveCustomXMLParts != null)
            {
                foreach (CustomXMLPart ap in ActiveCustomXMLParts)
                {
                    try
                    {
                        // Only parts whose root element is AtlasBatch are read. A part that throws
                        // while being read, or deserializes to null, is left out of the list.
                        if (ap.SelectSingleNode("/AtlasBatch") != null)
                        {
                            AtlasCommonClient.BatchUpload.BatchTask batchTask = AtlasCommonClient.BatchUpload.BatchXmlSerializer.Deserialize(ap.XML, new AtlasCommonClient.BatchUpload.TaskParameter() { AddIn = this });
                            if (batchTask != null)
                            {
                                batchTaskList.Add(batchTask);
                            }
                        }
                    }
                    catch
                    {

                    }
                }

            }
            return batchTaskList;
        }
        public void DeleteBatchTaskInDocument(AtlasCommonClient.BatchUpload.BatchTask task)
        {
            // The pattern comes from the task itself, so the batch can be deleted without building
            // its XML again.
            var matching = AtlasCommonClient.BatchUpload.BatchXmlSerializer.GetMatchPattern(task);
            try
            {
                // Delete failures are logged and shown, not rethrown, so ResolveEmptyBatchTasks
                // goes on to delete the remaining empty batches.
                DeleteCustomXmlPart(matching);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to delete batch task", ex);
                MessageBox.Show("Failed to delete batch task: " + ex.Message, AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        public bool RunActionTask(AtlasCommonClient.BatchUpload.ActionTask actionTask)
        {
            try
            {
                // Runs the task through _taskPatternActions. An exception is logged and turned
                // into false, so false means either a failed run or an exception.
                return _taskPatternActions.RunActionTask(actionTask, this);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Run action task failed", ex);
                return false;
            }
        }

        public AtlasCommonClient.BatchUpload.IActionTaskFactory GetActionTaskFactory()
        {
            return _actionTaskFactory;
        }

        /// <summary>
        /// タスクリストをロール単位に分割する
        /// タスクが1行でもエラーになったら全体がエラーになる
        /// </summary>
        /// <param name="uploadTask">uploadTaskオブジェクト</param>
        /// <param name="splitUploadTasks">バッチタスク</param>
        /// <returns>処理結果</returns>
        public bool SplitUploadTask(AtlasCommonClient.BatchUpload.UploadTask uploadTask, List<AtlasCommonClient.BatchUpload.UploadTask> splitUploadTasks)
        {
            // The template is resolved on the object returned by ObjectCopier.Clone, not on
            // uploadTask.Template itself. Every resolved result goes into queryResultsAll before
            // the task is split.
            Query uploadQuery = ObjectCopier.Clone(uploadTask.Template);
            List<TransactionLog> transactionLogs = new List<TransactionLog>();
            //フォーミュラリストに全体を取る
            List<QueryResult> queryResultsAll = new List<QueryResult>();

            string resolveResult;
            try
            {
                // A null or empty result means success. Any other text is an error message, and an
                // exception's message is handled the same way.
                resolveResult = ResolveUploadTemplate(uploadQuery, queryResultsAll, transactionLogs);
            }
            catch (Exception ex)
            {
                resolveResult = ex.Message;
                AtlasEventLog.Write(ex);
            }
            //エラーがなく値がフォーミュラリストにあれば進める
            if (string.IsNullOrEmpty(resolveResult))
            {
                // A successful resolve that produced no query results returns false without
                // setting a status message. With, say, three results, the splitter divides the
                // task among them.
                if (queryResultsAll.Count != 0)
                {
                    // The splitter gets GetContentSubRangeCount and GetContentSubRange as
                    // callbacks and adds the split tasks to splitUploadTasks. Its SplitTask result
                    // is returned.
                    var splitter = BatchTasks.UploadTaskSplitter.Create(uploadTask, uploadQuery, queryResultsAll, splitUploadTasks, GetContentSubRangeCount, GetContentSubRange);
                    return splitter.SplitTask();
                }
                else
                {
                    return false;
                }
            }
            //エラーがあれば終わる
            else
            {
                // The error text is stored on the task's status so the caller can show why the
                // split failed.
                uploadTask.TaskStatus.StatusMessage = resolveResult;
                return false;
            }

        }

        //exist data object in taskList?
        private bool ResolveDeleteTemplateInBatchTasks(string templateTitle, List<AtlasCommonClient.BatchUpload.BatchTask> affectedBatchTasks)
        {
            //Delete all copies of templates: Yes / No

            string headerLabel = AtlasLabelResource.GetLabel("@LBL14");
            // Asks whether the template should be removed from every batch listed. On Yes, each
            // batch is edited and saved, and then empty batches are offered for deletion. Returns
            // false only when the user answers No.
            string questionLabel = AtlasLabelResource.GetLabel("@LBL262");
            string captionLabel = AtlasLabelResource.GetLabel("@LBL108");

            bool yesExecuted = true;
            string confirmingMessage = string.Format("'{0}'{1}{2}", templateTitle, Environment.NewLine, headerLabel);
            StringBuilder stAffectedBatchTasks = new StringBuilder();

            for (int i = 0; i < affectedBatchTasks.Count; i++)
            {
                AtlasCommonClient.BatchUpload.BatchTask afBatchTask = affectedBatchTasks[i];
                stAffectedBatchTasks.AppendFormat("\t{0}. '{1}'", i + 1, afBatchTask.Title);
                stAffectedBatchTasks.AppendLine();
            }
            // For batches A and B the message reads: the quoted template title, the header label,
            // a blank line, "\t1. 'A'" and "\t2. 'B'" each on its own line, then the question
            // label. {2} is the newline in every place.
            string confirmingMessage2 = string.Format("{0}{2}{2}{1}{2}{3}", confirmingMessage, stAffectedBatchTasks, Environment.NewLine, questionLabel);
            if (DialogResult.Yes == MessageBox.Show(confirmingMessage2, captionLabel, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                foreach (AtlasCommonClient.BatchUpload.BatchTask batchTask in affectedBatchTasks)
                {
                    try
                    {
                        // The task is removed and the batch saved one batch at a time. Since
                        // SaveBatchTask reports its own failures, this catch sees only errors from
                        // the removal, and the loop goes on.
                        RemoveTaskFromBatch(templateTitle, batchTask);
                        SaveBatchTask(batchTask);
                    }
                    catch (Exception ex)
                    {
                        AtlasEventLog.Write(ex);
                        MessageBox.Show(string.Format("Failed to update batch task '{0}'\r\n{1}", templateTitle, ex.Message), AtlasAddInVersion, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // All affected batches are passed, including any whose update failed.
                ResolveEmptyBatchTasks(affectedBatchTasks);
            }
            else
            {
                yesExecuted = false;
            }
            return yesExecuted;
        }

        private void ResolveEmptyBatchTasks(List<AtlasCommonClient.BatchUpload.BatchTask> affectedBatchTasks)
        {
            //check whether there is empty Batch Task
            string headerLabel = AtlasLabelResource.GetLabel("@LBL27");
            string questionLabel = AtlasLabelResource.GetLabel("@LBL262");

            List<AtlasCommonClient.BatchUpload.BatchTask> emptyBatchTasks = new List<AtlasCommonClient.BatchUpload.BatchTask>();
            foreach (AtlasCommonClient.BatchUpload.BatchTask batchTask in affectedBatchTasks)
            {
                // A batch whose only task was the removed template now has TotalNumTasks of 0 and
                // is listed as empty.
                if (batchTask.TotalNumTasks == 0)
                    emptyBatchTasks.Add(batchTask);
            }

            if (emptyBatchTasks.Count > 0)
            {
                StringBuilder sbMessage = new StringBuilder();
                sbMessage.AppendLine(headerLabel);
                for (int i = 0; i < emptyBatchTasks.Count; i++)
                {
                    AtlasCommonClient.BatchUpload.BatchTask emptyBatchTask = emptyBatchTasks[i];
                    sbMessage.AppendFormat("\t{0}. {1}", i + 1, emptyBatchTask.Title);
                    sbMessage.AppendLine();
                }
                sbMessage.AppendLine();
                sbMessage.AppendLine();
                sbMessage.AppendFormat(questionLabel);

                // On Yes each empty batch's part is deleted; on No the empty batches stay stored.
                if (DialogResult.Yes == MessageBox.Show(sbMessage.ToString(), AtlasAddInVersion, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    foreach (AtlasCommonClient.BatchUpload.BatchTask emptyBatchTask in emptyBatchTasks)
                    {
                        DeleteBatchTaskInDocument(emptyBatchTask);
                    }
                }
            }
        }

        /// <summary>
        /// タイトル名を含むBatchTaskをすべて返す
        /// </summary>
        /// <param name="taskTitle">タスクタイトル名</param>
        /// <returns>該当する全部のBatchTaskリスト</returns>
        private List<AtlasCommonClient.BatchUpload.BatchTask> GetBatchTasksContainingTitle(string taskTitle)
        {
            // Each call reads and deserializes every batch part in the document again. A batch is
            // included when FindTask finds the title anywhere in it.
            var allBatchTasks = GetBatchTasksInDocument();
            var affectedBatchTasks = new List<AtlasCommonClient.BatchUpload.BatchTask>();
            foreach (var batchTask in allBatchTasks)
            {
                var foundTask = batchTask.FindTask(taskTitle);
                if (foundTask != null)
                {
                    affectedBatchTasks.Add(batchTask);
                }
            }

            return affectedBatchTasks;
        }

        private static void RemoveTaskFromBatch(string taskTitle, AtlasCommonClient.BatchUpload.BatchTask batchTask)
        {
            // A batch that does not contain the title is left unchanged.
            var foundTask = batchTask.FindTask(taskTitle);
            if (foundTask != null)
            {
                foundTask.RemoveFromParent(true);
            }
        }

        protected BatchTasks.ActionTaskPatterns TaskPatternActions
        {
            // This is the same instance that RunActionTask uses.
            get { return _taskPatternActions; }
        }

        #endregion

        #region Query manipulation
        /// <summary>
        /// convert Query Object to Xml
        /// </summary>
        protected string Query2Xml(Query query)
        {
            // Call shared method
            return Query2XmlDoc(query).InnerXml;
        }

        /// <summary>
        /// Query to XmlDocument
        /// </summary>
        protected XmlDocument Query2XmlDoc(Query query)
        {
            // Builds <Atlas><Query type id>base64<Output><OutputObject
            // name/>…</Output></Query></Atlas>. Query2Xml returns this as a string.
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement atlasNode = xmlDoc.CreateElement("Atlas");
            xmlDoc.AppendChild(atlasNode);

            XmlElement queryElement = xmlDoc.CreateElement("Query");
            atlasNode.AppendChild(queryElement);

            //Serialize to XML
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, query);

            // Serialize leaves the stream at its end, so the stream is rewound before being copied
            // into a buffer of its full length.
            byte[] serializedQuery = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(serializedQuery, 0, serializedQuery.Length);

            // The Output children carry only attributes, so the Query element's InnerText stays
            // exactly the base64 text that Xml2Query decodes.
            queryElement.InnerText = Convert.ToBase64String(serializedQuery);
            AttributeAppend(xmlDoc, queryElement, "type").InnerText = query.QueryType.ToString();
            // The type is always written; the id is written only when the query has an Id
            // attribute.
            if (query.Attributes.ContainsKey(AtlasQueryAttributeName.Id))
            {
                AttributeAppend(xmlDoc, queryElement, "id").InnerText = query.Attributes[AtlasQueryAttributeName.Id];
            }

            XmlElement outputNode = xmlDoc.CreateElement("Output");
            queryElement.AppendChild(outputNode);

            foreach (string outputObj in query.OutputObjects)
            {
                // The atlasNode variable is reused for each OutputObject element. The root is
                // already attached, so this does not affect it. OutputObjects {"R1","R2"} give two
                // elements named R1 and R2, in that order.
                atlasNode = xmlDoc.CreateElement("OutputObject");
                outputNode.AppendChild(atlasNode);
                AttributeAppend(xmlDoc, atlasNode, "name").InnerText = outputObj;
            }
            return xmlDoc;
        }

        /// <summary>
        /// Xml to Query
        /// </summary>
        protected static Query Xml2Query(string xml)
        {
            // Expects the /Atlas/Query layout that Query2XmlDoc writes. Any failure, such as a
            // missing node, bad base64 or a failed deserialization, is logged and gives null, so
            // callers must check for null.
            Query query = null;

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);

                XmlNode querynode = doc.SelectSingleNode(string.Format("/{0}/{1}", "Atlas", "Query"));
                byte[] serializedQuery = Convert.FromBase64String(querynode.InnerText);

                MemoryStream objMemoryStream = new MemoryStream();
                objMemoryStream.Write(serializedQuery, 0, serializedQuery.Length);
                // Types are resolved through AtlasTypeBinder during deserialization.
                BinaryFormatter bf = new BinaryFormatter { Binder = new AtlasTypeBinder() };
                objMemoryStream.Position = 0;
                query = (Query)bf.Deserialize(objMemoryStream);
                // The connection-name methods in the other part of this class read
                // DataConnection.Name directly, so a query stored without a connection is given
                // one named "v40".
                if (query.DataConnection == null)
                {
                    query.DataConnection = new DataConnection { Name = "v40" };
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex);
                query = null;
            }

            return query;
        }

        /// <summary>
        /// Snapshot Query to XmlDocument
        /// </summary>
        protected XmlDocument SnapShotQuery2XmlDoc(Query query)
        {
            // Builds the same layout as Query2XmlDoc, but writes the id attribute without checking
            // for it, so the query must carry an Id attribute.
            XmlDocument xmlDoc = new XmlDocument();

            XmlElement atlasNode = xmlDoc.CreateElement("Atlas");
            xmlDoc.AppendChild(atlasNode);

            XmlElement queryElement = xmlDoc.CreateElement("Query");
            atlasNode.AppendChild(queryElement);

            //Serialize to XML
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, query);

            byte[] serializedQuery = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(serializedQuery, 0, serializedQuery.Length);

            queryElement.InnerText = Convert.ToBase64String(serializedQuery);
            AttributeAppend(xmlDoc, queryElement, "type").InnerText = query.QueryType.ToString();
            AttributeAppend(xmlDoc, queryElement, "id").InnerText = query.Attributes[AtlasQueryAttributeName.Id];

            XmlElement outputNode = xmlDoc.CreateElement("Output");
            queryElement.AppendChild(outputNode);

            foreach (string outputObj in query.OutputObjects)
            {
                atlasNode = xmlDoc.CreateElement("OutputObject");
                outputNode.AppendChild(atlasNode);
                AttributeAppend(xmlDoc, atlasNode, "name").InnerText = outputObj;
            }
            return xmlDoc;
        }


        #endregion

        protected List<string> DataConnectionsReferencedFormulas()
        {
            // A new list is returned on each call because DataConnectionsShow adds the report
            // connection names to it.
            return new List<string>();
        }

    }
}
