/*
 * Builds the steps of a copy wizard that moves pages and their related contents from a cloned
 * source project into a target project. The view model lays out a checkable tree: pages with their
 * report queries, then Uploads, Batch tasks, Caches and Parameters group nodes. Items tied to the
 * selected pages' content titles start checked. Building the tree fills the related-content fields
 * in a fixed order, because the parameter step reads every list the earlier steps stored. On copy,
 * the checked items are gathered, connections are verified, clashing names are made unique, the
 * contents are written into the target, and CloseRequest is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.CommonClient;
using GalaSoft.MvvmLight;
namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement
{
    /// <summary>
    /// Base view model for copy wizards. Subclasses call the protected Show* methods to push steps
    /// onto Wizard and call CopyPagesIntoProject when the user finishes.
    /// </summary>
    public class WizardViewModelBase : ViewModelBase, IViewModelDialog
    {
        #region FIX_CONNECTION
        /// <summary>
        /// Title and button label of the step added when connection verification asks the user to
        /// fix connections.
        /// </summary>
        private const string FIX_CONNECTION_TITLE = "Fix connection";
        private const string FIX_CONNECTION_APPLY_LABEL = "Apply";
        #endregion
        #region Title
        /// <summary>
        /// Display names of the grouping nodes in the contents tree. They are public so other code
        /// can recognise these group nodes by name.
        /// </summary>
        public const string REPORTS_NODE = "Reports";
        public const string UPLOADS_NODE = "Uploads";
        public const string PARAMETERS_NODE = "Parameters";
        public const string BATCH_TASK_NODE = "Batch tasks";
        public const string CACHES_NODE = "Caches";
        #endregion
        #region Private fields
        /// <summary>
        /// Set once in the constructor from ObjectCopier.Clone. Every related-content lookup reads
        /// this instance through SourceProject, never the project passed in.
        /// </summary>
        private readonly Project _sourceProject;
        /// <summary>
        /// Caches found through the related report queries' data sources. Filled by
        /// GenerateCacheChildrenNodes and read by GetRelatedParameters.
        /// </summary>
        private IList<ClientQuery> _relatedCaches;
        /// <summary>
        /// Upload queries that reference any selected content title. Filled by
        /// GenerateUploadChildrenNodes and read by GetRelatedParameters.
        /// </summary>
        private IList<UploadQuery> _relatedUploadQueryList;
        /// <summary>
        /// Batch tasks that have an upload statement referencing a selected content title. Filled
        /// by GenerateBatchTasksChildrenNodes.
        /// </summary>
        private IList<BatchTask> _relatedBatchTasks;
        /// <summary>
        /// Report queries for all content titles of the pages being copied. Set at the end of
        /// GenerateNodesForPages and read by GetRelatedParameters.
        /// </summary>
        private IEnumerable<ClientQuery> _relatedReportQueries;
        #endregion

        /// <summary>
        /// Raised through OnCloseRequest once a copy has been saved, so the hosting dialog can
        /// close.
        /// </summary>
        public event Action CloseRequest;

        /// <summary>
        /// Controller handed to VerifyConnectionViewModel when a copy is verified.
        /// </summary>
        protected IAtlasController Atlas { get; private set; }

        #region CONSTRUCTORS
        /// <summary>
        /// saveProject is stored in SaveProject and invoked with the target workspace and project
        /// after a copy finishes. The wizard starts with no items.
        /// </summary>
        protected WizardViewModelBase(IAtlasController atlas, Project sourceProject, Action<IWorkspace, Project> saveProject)
	    {
            Atlas = atlas;
            SaveProject = saveProject;
            // All tree building and related-content lookups use this clone rather than the
            // sourceProject argument.
            _sourceProject = ObjectCopier.Clone(sourceProject);
            // Starts empty; each Show* method appends a step and makes it active.
            Wizard = new Wizard();
	    }

        /// <summary>
        /// Used only by CreateSample. Atlas, SaveProject and the source project stay null, so the
        /// resulting instance serves only to display sample wizard steps.
        /// </summary>
        private WizardViewModelBase()
        {}
        #endregion
        
        #region METHODS

        #region Show Wizards
        // User can select the contents that he is going to copy to the new project/template
        protected void ShowPagesToCopyWizard(string wizardTitle, Action<IList<NodeViewModel>> pagesSelectedCallback)
        {
            // This first step's tree has one project root, with every page as a child and nothing
            // checked. The user picks pages here, and pagesSelectedCallback receives the resulting
            // nodes.
            var contentsToCopyViewModel = new ContentsToCopyViewModel(GenerateNodeViewModels(SourceProject), pagesSelectedCallback);
            // Only NextCommand is set here, with no BackCommand, because this is the first step.
            var wizardItem = new WizardItem()
            {
                Title = wizardTitle,
                Content = contentsToCopyViewModel,
                NextCommand = contentsToCopyViewModel.ApplyCommand,
            };
            // The item is added before SetActive so that the wizard already holds the item it is
            // asked to activate.
            Wizard.Items.Add(wizardItem);
            Wizard.SetActive(wizardItem, true);
        }

        /// <summary>
        /// show 'Contents' tab from the nodeViewModels specified
        /// </summary>
        /// <param name="nodeViewModels">list of root nodes</param>
        /// <param name="contentsSelectedCallback"></param>
        // User can select the contents that he is going to copy to the new project/template
        protected void ShowContentsToCopyWizard(IEnumerable<NodeViewModel> nodeViewModels, Action<IList<NodeViewModel>> contentsSelectedCallback)
        {
            //This step removes following steps from list (which started from ContentsToCopy) that are required for copying to a different project/template
            Wizard.PopAfterItem(Wizard.Items.First(item => item.Content is ContentsToCopyViewModel));
            // GetPages keeps only the page nodes checked in the first step. Those pages then seed
            // the per-page contents tree built by the overload below.
            ShowContentsToCopyWizard(GetPages(nodeViewModels), contentsSelectedCallback);
        }

        /// <summary>
        /// Builds the contents step for an explicit page list. wizardTitle falls back to "Copy
        /// selected contents..." when null. NextOrFinish and the back command make this a closing
        /// step that can return to the page choice.
        /// </summary>
        protected void ShowContentsToCopyWizard(IList<Page> pages, Action<IList<NodeViewModel>> contentsSelectedCallback, string wizardTitle = null)
        {
            // Calls the virtual GenerateNodeViewModels, so a subclass that overrides it changes
            // the tree shown here.
            var viewModel = new ContentsToCopyViewModel(GenerateNodeViewModels(pages), contentsSelectedCallback);
            var wizardItem = new WizardItem()
            {
                Title = wizardTitle ?? "Copy selected contents...",
                Content = viewModel,
                NextCommandType = WizardNextCommandType.NextOrFinish,
                NextCommand = viewModel.ApplyCommand,
                BackCommand = Wizard.PreviousItemCommand,
            };
            // The item is appended and activated in the same way as the first step.
            Wizard.Items.Add(wizardItem);
            Wizard.SetActive(wizardItem, true);
        }
        #endregion

        #region General Logic
        /// <summary>
        /// Return pages that are checked in the tree
        /// </summary>
        /// <param name="nodeViewModels"></param>
        /// <returns></returns>
        protected IList<Page> GetPages(IEnumerable<NodeViewModel> nodeViewModels)
        {
            // Flattens every root's descendants and keeps nodes holding a Page whose IsChecked
            // equals true, so nodes in an unset or false state are skipped.
            return
                nodeViewModels
                    .SelectMany(node => node.GetAllDescendents())
                    .Where(node => node.Content is Page && node.IsChecked == true)
                    .Select(node => (Page)node.Content).ToList();
        }

        /// <summary>
        /// Return report queries stored in pages that are checked in the tree
        /// </summary>
        /// <param name="nodeViewModels"></param>
        /// <returns></returns>
        protected IList<ClientQuery> GetReportQueries(IEnumerable<NodeViewModel> nodeViewModels)
        {
            // Two passes: first the checked page nodes, then the checked ClientQuery nodes beneath
            // them. A report query under an unchecked page is therefore never returned, even if
            // that query node itself is checked.
            return
                nodeViewModels
                    .SelectMany(node => node.GetAllDescendents())
                    .Where(node => node.Content is Page && node.IsChecked == true)
                    .SelectMany(node => node.GetAllDescendents())
                    .Where(node => node.Content is ClientQuery && node.IsChecked == true)
                    .Select(node => (ClientQuery)node.Content).ToList();
        }

        /// <summary>
        /// Only used for the page-picking step. The tree is a single level of pages, with no
        /// contents or group nodes.
        /// </summary>
        private IEnumerable<NodeViewModel> GenerateNodeViewModels(Project project)
        {
            var nodeViewModels = new List<NodeViewModel>();
            var projectNode = new NodeViewModel() { Name = project.Name, Content = project, IsChecked = false };
            nodeViewModels.Add(projectNode);
            foreach (var page in project.Pages)
            {
                var pageNode = new NodeViewModel() { Name = page.Title, Content = page, IsChecked = false, Parent = projectNode };
                projectNode.Children.Add(pageNode);
            }
            return nodeViewModels;
        }

        /// <summary>
        /// The order of these calls matters. The page step sets _relatedReportQueries, the upload
        /// and batch step sets _relatedUploadQueryList and _relatedBatchTasks, and the cache step
        /// sets _relatedCaches before GetRelatedParameters reads all four.
        /// </summary>
        protected virtual IEnumerable<NodeViewModel> GenerateNodeViewModels(IList<Page> pagesToCopy)
        {
            // Roots come out in this order: one node per page, then Uploads, Batch tasks, Caches
            // and Parameters.
            var nodeList = new List<NodeViewModel>();
            // Content titles of every selected page, which act as the content ids used to find
            // related queries.
            IList<string> contentIdList = GetContentIds(pagesToCopy);
            GenerateNodesForPages(pagesToCopy, nodeList, contentIdList);
            GenerateNodesForUploadAndBatchTask(nodeList, contentIdList);
            GenerateNodesForCacheAndParameters(nodeList, contentIdList);
            return nodeList;
        }

        /// <summary>
        /// Caches come before Parameters because GetRelatedParameters reads _relatedCaches, which
        /// GenerateCacheChildrenNodes sets.
        /// </summary>
        private void GenerateNodesForCacheAndParameters(List<NodeViewModel> nodeList, IEnumerable<string> contentIdList)
        {
            // Generate Caches node and populate child nodes
            var cacheNode = new NodeViewModel { Name = CACHES_NODE };
            // Fills the children and also sets _relatedCaches.
            GenerateCacheChildrenNodes(cacheNode, contentIdList);
            nodeList.Add(cacheNode);

            // Generate Parameters node and populate child nodes
            var parametersNode = new NodeViewModel { Name = PARAMETERS_NODE };
            // Must follow the cache step above and the page, upload and batch steps, because it
            // reads all four related-content fields.
            GenerateParametersChildrenNodes(parametersNode);
            nodeList.Add(parametersNode);
        }

        // This method is also called for template in Template creation wizard
        protected void GenerateNodesForUploadAndBatchTask(List<NodeViewModel> nodeList, IList<string> contentIdList)
        {
            // Generate Uploads node and populate child nodes
            var uploadNode = new NodeViewModel { Name = UPLOADS_NODE };
            // Sets _relatedUploadQueryList as a side effect, which the parameter step reads later.
            GenerateUploadChildrenNodes(uploadNode, contentIdList);
            // The Uploads group is added as a root even when it has no children.
            nodeList.Add(uploadNode);

            // Generate Batch tasks node and populate child nodes
            var batchTasksNode = new NodeViewModel { Name = BATCH_TASK_NODE };
            // Sets _relatedBatchTasks as a side effect.
            GenerateBatchTasksChildrenNodes(batchTasksNode, contentIdList);
            // Added as a root, like Uploads, whatever its child count.
            nodeList.Add(batchTasksNode);
        }

        /// <summary>
        /// Collects the titles of each page's non-null layout contents, keeping repeats. For
        /// example, pages holding "A","B" and "B" give ["A","B","B"].
        /// </summary>
        protected IList<string> GetContentIds(IEnumerable<Page> pages)
        {
            return pages.SelectMany(page => GetPageContents(page).Select(content => content.Title)).ToList();
        }

        /// <summary>
        /// For each page, adds a root node with a single Reports child that holds the queries for
        /// that page's own content titles.
        /// </summary>
        protected void GenerateNodesForPages(IEnumerable<Page> pagesToCopy, IList<NodeViewModel> nodeList, IList<string> contentIdList)
        {
            foreach (Page page in pagesToCopy)
            {
                // The page node sets no IsChecked, and VerifyCheckState runs once its Reports
                // child has been attached.
                var pageNode = new NodeViewModel { Name = page.Title, Content = page };
                nodeList.Add(pageNode);
                var reportNode = new NodeViewModel { Name = REPORTS_NODE, Parent = pageNode };
                // Passes only this page's content titles, so each Reports node lists only the
                // queries belonging to that page.
                GenerateReportChildrenNodes(reportNode, GetContentIds(new[] { page }));
                pageNode.Children.Add(reportNode);
                pageNode.VerifyCheckState();
            }
            // Uses the combined title list of all pages. This list, not the per-page lists, later
            // drives parameter relatedness.
            _relatedReportQueries = GetRelatedReportQueries(contentIdList);
        }

        /// <summary>
        /// Lists every batch task of the source project. Only the tasks linked to the selected
        /// contents start checked, so the user can add or drop the others.
        /// </summary>
        private void GenerateBatchTasksChildrenNodes(NodeViewModel batchTaskNode, IList<string> contentIdList)
        {
            // Reads from the cloned SourceProject, so the nodes point at the clone's BatchTask
            // instances.
            List<BatchTask> allBatchTasks = GetProjectBatchTasks(SourceProject);

            // Stored in the field because GetRelatedParameters needs it later.
            _relatedBatchTasks = GetRelatedBatchTasks(allBatchTasks, contentIdList);
            foreach (BatchTask batchTask in allBatchTasks)
            {
                // Contains works here because both lists hold the same instances taken from
                // allBatchTasks.
                var node = new NodeViewModel { Name = batchTask.Title, IsChecked = _relatedBatchTasks.Contains(batchTask), Parent = batchTaskNode, Content = batchTask };
                batchTaskNode.Children.Add(node);
            }
            // Runs after all children exist, so the group node is checked against its complete set
            // of children.
            batchTaskNode.VerifyCheckState();
        }

        private void GenerateParametersChildrenNodes(NodeViewModel parametersNode)
        {
            // Every parameter of the source project is listed. A parameter starts checked only if
            // one of the related contents found earlier refers to its name.
            List<DocumentParameter> allParameters = GetProjectParameters(SourceProject);
            // Relies on the four related-content fields already being set.
            IList<DocumentParameter> relatedParameters = GetRelatedParameters(allParameters);
            foreach (var parameter in allParameters)
            {
                // The parameter's Name is the node label, and the content tests compare against
                // that same value.
                var paramNode = new NodeViewModel { Name = parameter.Name, IsChecked = relatedParameters.Contains(parameter), Parent = parametersNode, Content = parameter };
                parametersNode.Children.Add(paramNode);
            }
            // Called once all parameter children have been added.
            parametersNode.VerifyCheckState();
        }

        private void GenerateCacheChildrenNodes(NodeViewModel cacheNode, IEnumerable<string> contentIdList)
        {
            // Caches are saved presentation queries whose Presentation is a CachePresentation.
            // Other saved queries count as report queries.
            List<ClientQuery> allCaches = GetSavedQueries(SourceProject).Where(query => query.Presentation is CachePresentation).ToList();

            // Stored in the field for the parameter step that runs next.
            _relatedCaches = GetRelatedCaches(allCaches, contentIdList);
            foreach (ClientQuery cache in allCaches)
            {
                // Caches are labelled and matched by ContentControlTitle, the same key used to
                // link them to data sources.
                var node = new NodeViewModel { Name = cache.ContentControlTitle, IsChecked = _relatedCaches.Contains(cache), Parent = cacheNode, Content = cache };
                cacheNode.Children.Add(node);
            }
            // Called after the cache loop has attached every child.
            cacheNode.VerifyCheckState();
        }
        
        /// <summary>
        /// Returns the dictionary's live value collection. Writes to
        /// ContentIdToPresentationQueryDict are visible to anyone still enumerating it.
        /// </summary>
        private static Dictionary<string, ClientQuery>.ValueCollection GetSavedQueries(Project project)
        {
            return project.ContentIdToPresentationQueryDict.Values;
        }

        private void GenerateUploadChildrenNodes(NodeViewModel uploadNode, IList<string> contentIdList)
        {
            // Every upload query of the source project becomes a child node. Only those that
            // reference a selected content title start checked.
            List<UploadQuery> allUploadQueries = GetProjectUploadQueres(SourceProject);

            // Stored in the field because GetRelatedParameters checks parameter names against it.
            _relatedUploadQueryList = GetRelatedUploadQueries(allUploadQueries, contentIdList);
            foreach (UploadQuery upQuery in allUploadQueries)
            {
                // The same instances are both shown and tested with Contains, so default reference
                // equality is enough.
                var node = new NodeViewModel { Name = upQuery.Title, Parent = uploadNode, Content = upQuery, IsChecked = _relatedUploadQueryList.Contains(upQuery) };
                uploadNode.Children.Add(node);
            }
            // Called after the last upload child is added.
            uploadNode.VerifyCheckState();
        }

        private void GenerateReportChildrenNodes(NodeViewModel reportNode, IEnumerable<string> contentIdList)
        {
            // Each page's Reports node lists only the queries for that page's own content ids.
            var reportQueries = GetRelatedReportQueries(contentIdList);
            // Every report query found for the page starts checked. Unlike the other groups, there
            // are no unchecked candidates here.
            foreach (var clientQuery in reportQueries)
            {
                var node = new NodeViewModel { Name = clientQuery.ContentControlTitle, IsChecked = true, Parent = reportNode, Content = clientQuery };
                reportNode.Children.Add(node);
            }
            reportNode.VerifyCheckState();
        }

        /// <summary>
        /// Search through project for queries with the specified content Ids
        /// </summary>
        /// <param name="contentIdList"></param>
        /// <returns>List of ClientQueries (reports) related to the list of content ids that are passed in</returns>
        private IEnumerable<ClientQuery> GetRelatedReportQueries(IEnumerable<string> contentIdList)
        {
            // Looks up each title in ContentIdToPresentationQueryDict and drops titles with no
            // saved query. Repeated titles give repeated results: ["A","B","A"] with only A saved
            // returns [qA, qA].
            return contentIdList.Select(contentId => GetProjectSavedQuery(SourceProject, contentId)).Where(query => query != null).ToList();
        }

        private IList<UploadQuery> GetRelatedUploadQueries(IEnumerable<UploadQuery> uploadQueries,
                                                           IList<string> contentIdList)
        {
            // An upload query is related if it references at least one of the given content ids.
            var relatedUploadQueries = new List<UploadQuery>();
            foreach (UploadQuery uploadQuery in uploadQueries)
            {
                foreach (var replacedContent in contentIdList)
                {
                    if (ReferenceOperations.ContainsContentId(uploadQuery, replacedContent))
                    {
                        relatedUploadQueries.Add(uploadQuery);
                        // Stops at the first matching id, so each upload query is added at most
                        // once however many ids it references.
                        break;
                    }
                }
            }
            return relatedUploadQueries;
        }

        private IList<ClientQuery> GetRelatedCaches(IList<ClientQuery> cacheList, IEnumerable<string> contentIdList)
        {
            // A cache is related when a related report query reads from a data source of type
            // Cache whose Name equals the cache's ContentControlTitle.
            IList<ClientQuery> relatedCaches = new List<ClientQuery>();
            foreach (ClientQuery query in GetRelatedReportQueries(contentIdList))
            {
                // Walks union query, master queries, server queries, then data sources, and keeps
                // only the cache-type sources.
                foreach (DataSource ds in query.UnionQuery.MasterQueries.SelectMany(masterQuery => masterQuery.ServerQueries).SelectMany(serverQueries => serverQueries.DataSourcesList).Where(ds => ds.DataSourceType == DataSourceType.Cache).ToList())
                {
                    // When several caches share a title, the first one in cacheList wins.
                    ClientQuery cacheQuery = cacheList.FirstOrDefault(cache => cache.ContentControlTitle == ds.Name);
                    // The Contains check keeps a cache used by several reports or data sources
                    // from being listed twice.
                    if (cacheQuery != null && !relatedCaches.Contains(cacheQuery))
                    {
                        relatedCaches.Add(cacheQuery);
                    }
                }
            }
            return relatedCaches;
        }
        /// <summary>
        /// Treats each parameter's Name as a content id. The parameter is related when any related
        /// report, upload, cache, or upload statement inside a related batch task references that
        /// name. The four fields must be filled first, or the Any calls have nothing to read.
        /// </summary>
        private IList<DocumentParameter> GetRelatedParameters(IEnumerable<DocumentParameter> parameterList)
        {
            var relatedParameters = new List<DocumentParameter>();
            foreach (DocumentParameter docParam in parameterList)
            {
                string contentId = docParam.Name;
                if (_relatedReportQueries.Any(query => ReferenceOperations.ContainsContentId(query, contentId)) ||
                    _relatedUploadQueryList.Any(uploadQuery => ReferenceOperations.ContainsContentId(uploadQuery, contentId)) ||
                    _relatedCaches.Any(query => ReferenceOperations.ContainsContentId(query, contentId)) ||
                    _relatedBatchTasks.Any(batchTask => batchTask.GetAllStatements().Any(statement => statement is UploadStatement && ReferenceOperations.ContainsContentId(((UploadStatement)statement).UploadQuery, contentId))))
                {
                    relatedParameters.Add(docParam);
                }
            }
            return relatedParameters;
        }

        /// <summary>
        /// A batch task is related when any of its upload statements' queries references one of the
        /// content ids. GetRelatedUploadQueries is reused to decide this.
        /// </summary>
        private IList<BatchTask> GetRelatedBatchTasks(IEnumerable<BatchTask> batchTaskList, IList<string> contentIdList)
        {
            var relatedBatchTasks = new List<BatchTask>();
            foreach (BatchTask batchTask in batchTaskList)
            {
                // Only UploadStatement entries count. Other statement kinds in the task never make
                // it related.
                List<UploadQuery> uploadQueries = batchTask.GetAllStatements().Where(statement => statement is UploadStatement).Select(statement => ((UploadStatement)statement).UploadQuery).ToList();
                if (GetRelatedUploadQueries(uploadQueries, contentIdList).Any())
                {
                    relatedBatchTasks.Add(batchTask);
                }
            }
            return relatedBatchTasks;
        }

        // In document design wizard, we need to clone Pages without any modification
        // In template creation wizard, we need to clone Pages and modify property values
        protected Page ClonePage(Page pageToClone)
        {
            // The clone gets three values reset: IsThumbnail false, TabIndex 0 and IsVisible
            // false. The argument page is left as it is.
            var createdPage = ObjectCopier.Clone(pageToClone);
            createdPage.IsThumbnail = false;
            createdPage.TabIndex = 0;
            createdPage.IsVisible = false;
            return createdPage;
        }

        /// <summary>
        /// Pulls checked contents out of the whole tree by type. Only ClientQuery items with a
        /// CachePresentation go into cacheQueries, while report queries are gathered separately by
        /// GetReportQueries.
        /// </summary>
        protected void ExtractContentsFromNodeList(IList<NodeViewModel> nodeList, out IList<UploadQuery> uploadQueries,
                                                   out IList<ClientQuery> cacheQueries,
                                                   out IList<BatchTask> batchTasks,
                                                   out IList<DocumentParameter> parameterList)
        {
            // The same flatten-and-filter pattern is repeated for each of the four output lists.
            // Only the target type changes.
            uploadQueries =
                nodeList
                    .SelectMany(node => node.GetAllDescendents())
                    .Where(node => node.IsChecked == true)
                    .Select(node => node.Content)
                    .OfType<UploadQuery>()
                    .ToList();
            // The presentation filter keeps checked report queries out of the cache list.
            cacheQueries =
                nodeList
                    .SelectMany(node => node.GetAllDescendents())
                    .Where(node => node.IsChecked == true)
                    .Select(node => node.Content)
                    .OfType<ClientQuery>()
                    .Where(query => query.Presentation is CachePresentation)
                    .ToList();
            batchTasks =
                nodeList
                    .SelectMany(node => node.GetAllDescendents())
                    .Where(node => node.IsChecked == true)
                    .Select(node => node.Content)
                    .OfType<BatchTask>()
                    .ToList();
            parameterList =
                nodeList
                    .SelectMany(node => node.GetAllDescendents())
                    .Where(node => node.IsChecked == true)
                    .Select(node => node.Content)
                    .OfType<DocumentParameter>()
                    .ToList();
        }

        /// <summary>
        /// Write order matters. Reports and caches both go into ContentIdToPresentationQueryDict
        /// keyed by ContentControlTitle, so a cache with the same title as a report overwrites that
        /// report entry.
        /// </summary>
        protected void SaveContentsIntoProject(Project target, IEnumerable<ClientQuery> reportQueries,
                                               IEnumerable<UploadQuery> uploadQueries,
                                               IEnumerable<ClientQuery> cacheQueries,
                                               IEnumerable<BatchTask> batchTasks,
                                               IEnumerable<DocumentParameter> parameterList)
        {
            foreach (ClientQuery query in reportQueries)
            {
                // Stores the query under its ContentControlTitle, which by then holds the renamed
                // title.
                SaveQuery(query.ContentControlTitle, query, target);
            }
            foreach (UploadQuery uploadQuery in uploadQueries)
            {
                // Keyed by upload title, which CheckDuplicatesInUploadQueries has already made
                // unique against the target.
                SaveUploadQuery(target, uploadQuery);
            }
            foreach (ClientQuery query in cacheQueries)
            {
                SaveQuery(query.ContentControlTitle, query, target);
            }
            foreach (BatchTask batchTask in batchTasks)
            {
                // Keyed by batch task title, which CheckDuplicatesInBatchTasks made unique
                // beforehand.
                SaveBatchTask(target, batchTask);
            }
            foreach (DocumentParameter documentParameter in parameterList)
            {
                // Parameters whose names already existed in the target were removed earlier, so
                // these writes only add names the target lacked.
                SaveParameter(target, documentParameter);
            }
        }

        protected void SaveQuery(string id, ClientQuery clientQuery, Project target)
        {
            // An indexer assignment replaces any query already stored under the same id.
            target.ContentIdToPresentationQueryDict[id] = clientQuery;
        }
        /// <summary>
        /// Copy the pages referenced in the nodeList into the target project, including support files (report queries and upload queries)
        /// </summary>
        /// <param name="nodeList">nodes representing the pages and all its children contents</param>
        /// <param name="targetWorkspace"></param>
        /// <param name="targetProject"></param>
        /// <param name="saveQueryCallback"></param>
        /// <param name="copyCompletedCallback"></param>
        protected void CopyPagesIntoProject(IList<NodeViewModel> nodeList, IWorkspace targetWorkspace,
                                            Project targetProject, Action<string, ClientQuery> saveQueryCallback, Action<IWorkspace, Project> copyCompletedCallback)
        {
            // With an empty node list nothing is verified or saved, and CloseRequest is not
            // raised.
            if (nodeList.Any())
            {
                IList<UploadQuery> uploadQueries;
                IList<ClientQuery> cacheQueries;
                IList<BatchTask> batchTasks;
                IList<DocumentParameter> parameterList;
                // Selected pages and report queries come from the tree's checked page branches.
                // The other content kinds are gathered from any checked node.
                IList<Page> selectedPages = GetPages(nodeList);
                IList<ClientQuery> reportQueries = GetReportQueries(nodeList);
                ExtractContentsFromNodeList(nodeList, out uploadQueries, out cacheQueries, out batchTasks,
                                            out parameterList);

                // Drops caches whose title already exists among the target's saved queries. The
                // target keeps its own copy instead of getting an overwrite.
                RemoveDuplicate(targetProject, cacheQueries);
                // Drops parameters whose names already exist in the target, for the same reason.
                RemoveDuplicate(targetProject, parameterList);

                // Also supplies ReplaceConnectionCommand for the fix-connection step built below.
                var verify = new VerifyConnectionViewModel(Atlas);
                // Verifies reports, uploads and batch tasks; cache queries are not passed in. The
                // empty IQuery array makes the Concat chain an IQuery sequence, which lets the
                // different query types be combined.
                var param = new VerifyConnectionParameter(new IQuery[0].Concat(reportQueries).Concat(uploadQueries).Concat(batchTasks).ToArray())
                    .OnConnectionsVerified(isValid =>
                                               {
                                                   // Names already given in this copy. The resolver
                                                   // avoids these as well as existing target titles, so
                                                   // two copied contents never end up with the same
                                                   // title.
                                                   var contentsCopiedList = new List<string>();
                                                   foreach (var c in selectedPages.SelectMany(page => GetPageContents(page)))
                                                   {
                                                       var oldName = c.Title;
                                                       // A title counts as taken if any content on a target
                                                       // page already has it or an earlier content in this
                                                       // loop was given it.
                                                       var newName = new UniqueNameResolver
                                                                          {
                                                                              ContentNameExists = contentName => IsContentExist(targetProject, contentName) || contentsCopiedList.Contains(contentName)
                                                                          }.GetUniqueContentName(oldName, true);
                                                       contentsCopiedList.Add(newName);
                                                       // Renaming only happens on a clash. The content
                                                       // title changes, the matching report query is
                                                       // retitled, and references to the old name are
                                                       // rewritten in every copied query.
                                                       if (oldName != newName)
                                                       {
                                                           c.Title = newName;
                                                           // Matches on the old title, so it must run before
                                                           // the query's ContentControlTitle is changed.
                                                           var query = reportQueries.FirstOrDefault(q => q.ContentControlTitle == oldName);
                                                           if (query != null)
                                                           {
                                                               query.ContentControlTitle = newName;
                                                           }
                                                           // Caches are included here, so references inside
                                                           // copied caches follow the renamed content as well.
                                                           var allQueries = new IQuery[0].Concat(reportQueries).Concat(uploadQueries).Concat(cacheQueries).Concat(batchTasks);
                                                           ReferenceOperations.UpdateReferencesInQueries(oldName, newName, allQueries, null, null, null);
                                                       }
                                                   }
                                                   // Upload and batch task titles are made unique only
                                                   // after the content renames are done, and before
                                                   // SaveContentsIntoProject writes them under those
                                                   // titles.
                                                   CheckDuplicatesInUploadQueries(targetProject, uploadQueries);
                                                   CheckDuplicatesInBatchTasks(targetProject, batchTasks);
                                                   // Writes reports, uploads, caches, batch tasks and
                                                   // parameters into the target.
                                                   SaveContentsIntoProject(targetProject, reportQueries, uploadQueries, cacheQueries, batchTasks, parameterList);
                                                   foreach (Page page in selectedPages)
                                                   {
                                                       // Each page is inserted at index 0, so the pages end
                                                       // up in reverse order: [P1,P2] gives a target that
                                                       // starts [P2,P1,...].
                                                       targetProject.Pages.Insert(0, page);
                                                       // The page title gets "_Copy" appended. This is
                                                       // separate from the content-title renaming above.
                                                       page.Title += "_Copy";
                                                   }
                                                   // SaveProject is the delegate given to the
                                                   // constructor. It persists the modified target
                                                   // before the optional callback runs.
                                                   SaveProject(targetWorkspace, targetProject);
                                                   if (copyCompletedCallback != null)
                                                   {
                                                       // Invoked only when supplied, and always after the
                                                       // project has been saved.
                                                       copyCompletedCallback(targetWorkspace, targetProject);
                                                   }
                                                   // Closing is the last step, so listeners see a
                                                   // target that is already saved.
                                                   OnCloseRequest();
                                               })
                    .OnNeedToFixConnection(verifyViewModel =>
                                               {
                                                   // Removes any steps after the active one before
                                                   // adding the fix step. Repeated verification
                                                   // failures therefore replace the fix step instead of
                                                   // stacking new ones.
                                                   Wizard.PopAfterItem(Wizard.Active);
                                                   var wizardItem = new WizardItem
                                                                        {
                                                                            Title = FIX_CONNECTION_TITLE,
                                                                            Content = verifyViewModel,
                                                                            BackCommand = Wizard.PreviousItemCommand,
                                                                            NextCommand = verify.ReplaceConnectionCommand,
                                                                            NextLabel = FIX_CONNECTION_APPLY_LABEL
                                                                        };
                                                   // Its Next button applies the connection
                                                   // replacement, while Back returns to the previous
                                                   // step.
                                                   Wizard.Items.Add(wizardItem);
                                                   Wizard.SetActive(wizardItem, true);
                                               });
                // Starts verification with the parameter built above. The copy and close steps run
                // only from the OnConnectionsVerified callback.
                verify.VerifyConnections(param);
            }
        }

        /// <summary>
        /// Called by CopyPagesIntoProject to persist the target project after a copy.
        /// </summary>
        protected Action<IWorkspace, Project> SaveProject { get; set; }

        /// <summary>
        /// Renames copied batch tasks whose titles clash with the target's tasks or with titles
        /// already given in this batch. Without this, SaveBatchTask's keyed write would overwrite
        /// the target's task.
        /// </summary>
        private static void CheckDuplicatesInBatchTasks(Project target, IEnumerable<BatchTask> batchTasks)
        {
            // Records each assigned title so that two copied tasks with the same title get
            // different names.
            var batchTasksCopiedList = new List<string>();
            foreach (var batchTask in batchTasks)
            {
                var oldName = batchTask.Title;
                string newName = new UniqueNameResolver
                                     {
                                         ContentNameExists = contentName => GetProjectBatchTasks(target).Any(query => query.Title == contentName) || batchTasksCopiedList.Contains(contentName)
                                     }.GetUniqueContentName(oldName, false);
                // The final title is recorded even when unchanged, so later tasks in the loop
                // avoid it.
                batchTasksCopiedList.Add(newName);
                if (oldName != newName)
                {
                    batchTask.Title = newName;
                }
            }
        }

        /// <summary>
        /// Follows the same renaming rule as CheckDuplicatesInBatchTasks, but for upload query
        /// titles, which SaveUploadQuery uses as the key.
        /// </summary>
        private static void CheckDuplicatesInUploadQueries(Project target, IEnumerable<UploadQuery> uploadQueries)
        {
            // Tracks the upload titles assigned so far in this copy.
            var uploadsCopiedList = new List<string>();
            foreach (var uploadQuery in uploadQueries)
            {
                var oldName = uploadQuery.Title;
                string newName = new UniqueNameResolver
                                     {
                                         ContentNameExists = contentName => GetProjectUploadQueres(target).Any(query => query.Title == contentName) || uploadsCopiedList.Contains(contentName)
                                     }.GetUniqueContentName(oldName, false);
                // Unchanged titles are recorded as well, so later uploads in the loop cannot take
                // them.
                uploadsCopiedList.Add(newName);
                if (oldName != newName)
                {
                    uploadQuery.Title = newName;
                }
            }
        }

        /// <summary>
        /// The match is on ContentControlTitle only. Any cache in the target with the same title
        /// causes the copied cache to be dropped, whatever its contents.
        /// </summary>
        private void RemoveDuplicate(Project project, IList<ClientQuery> cacheQueries)
        {
            var toRemove = cacheQueries
                .Where(cacheQuery => GetSavedQueries(project).Any(query => query.ContentControlTitle == cacheQuery.ContentControlTitle))
                .ToList();
            cacheQueries.RemoveRange(toRemove);
        }

        /// <summary>
        /// Parameters are matched by Name against the target's parameters.
        /// </summary>
        private void RemoveDuplicate(Project project, IList<DocumentParameter> parameterList)
        {
            var toRemove = parameterList
                .Where(parameter => GetProjectParameters(project).Any(param => param.Name == parameter.Name))
                .ToList();
            parameterList.RemoveRange(toRemove);
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void OnCloseRequest()
        {
            if (CloseRequest != null)
            {
                CloseRequest();
            }
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Holds the ordered step items and the active item. It has a public setter so CreateSample
        /// can replace it.
        /// </summary>
        public Wizard Wizard { get; set; }
        /// <summary>
        /// The cloned project made in the constructor.
        /// </summary>
        public Project SourceProject
        {
            get { return _sourceProject; }
        }
        #endregion

        /// <summary>
        /// Null layout slots are filtered out, so callers can read Title safely.
        /// </summary>
        private static IEnumerable<ContentBase> GetPageContents(Page page)
        {
            return page.Layout.GetContents().Where(content => content != null);
        }

        /// <summary>
        /// Returns a snapshot list of the dictionary values, which Contains checks and node
        /// building then use.
        /// </summary>
        private static List<BatchTask> GetProjectBatchTasks(Project sourceProject)
        {
            return sourceProject.BatchTasks.Values.ToList();
        }

        /// <summary>
        /// Returns a list copied from the Parameters dictionary values.
        /// </summary>
        private static List<DocumentParameter> GetProjectParameters(Project project)
        {
            return project.Parameters.Values.ToList();
        }

        /// <summary>
        /// Returns a list copied from the UploadQueries dictionary values.
        /// </summary>
        private static List<UploadQuery> GetProjectUploadQueres(Project project)
        {
            return project.UploadQueries.Values.ToList();
        }

        /// <summary>
        /// TryGetValue leaves savedQuery null when the id is missing, and GetRelatedReportQueries
        /// then filters that null out.
        /// </summary>
        private static ClientQuery GetProjectSavedQuery(Project project, string queryId)
        {
            ClientQuery savedQuery;
            project.ContentIdToPresentationQueryDict.TryGetValue(queryId, out savedQuery);
            return savedQuery;
        }

        /// <summary>
        /// Keyed by title; a later write with the same title replaces the stored upload query.
        /// </summary>
        private static void SaveUploadQuery(Project project, UploadQuery uploadQuery)
        {
            project.UploadQueries[uploadQuery.Title] = uploadQuery;
        }

        /// <summary>
        /// Keyed by parameter name, replacing any existing entry with that name.
        /// </summary>
        private static void SaveParameter(Project target, DocumentParameter documentParameter)
        {
            target.Parameters[documentParameter.Name] = documentParameter;
        }

        /// <summary>
        /// Keyed by batch task title, replacing any existing task with that title.
        /// </summary>
        private static void SaveBatchTask(Project target, BatchTask batchTask)
        {
            target.BatchTasks[batchTask.Title] = batchTask;
        }

        /// <summary>
        /// Scans every content on every target page. string.Equals here is an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        private bool IsContentExist(Project project, string contentTitle)
        {
            return project.Pages.SelectMany(page => page.Layout.GetContents()).Any(c => c != null && c.Title.Equals(contentTitle));
        }

        /// <summary>
        /// Sample instance with the first of the four sample steps active.
        /// </summary>
        public static WizardViewModelBase SampleFirstPage
        {
            get
            {
                var viewModel = CreateSample();
                viewModel.Wizard.Active = viewModel.Wizard.Items.First();
                return viewModel;
            }
        }

        /// <summary>
        /// Sample instance with the final "Last" step active.
        /// </summary>
        public static WizardViewModelBase SampleLastPage
        {
            get
            {
                var viewModel = CreateSample();
                viewModel.Wizard.Active = viewModel.Wizard.Items.Last();
                return viewModel;
            }
        }

        /// <summary>
        /// Builds four steps wired to the wizard's own next and previous commands. Only the last
        /// step uses NextOrFinish, with the label "Create".
        /// </summary>
        private static WizardViewModelBase CreateSample()
        {
            var wizard = new Wizard();
            wizard.Items.Add(new WizardItem() { Title = "First", NextCommand = wizard.NextItemCommand });
            wizard.Items.Add(new WizardItem() { Title = "Page 2", NextCommand = wizard.NextItemCommand, BackCommand = wizard.PreviousItemCommand });
            wizard.Items.Add(new WizardItem() { Title = "Page 3", NextCommand = wizard.NextItemCommand, BackCommand = wizard.PreviousItemCommand });
            wizard.Items.Add(new WizardItem() { Title = "Last", BackCommand = wizard.PreviousItemCommand, NextLabel = "Create", NextCommandType = WizardNextCommandType.NextOrFinish });
            return new WizardViewModelBase()
            {
                Wizard = wizard
            };
        }
    }
}
