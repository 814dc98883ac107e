/*
 * Builds the tree of connections and tables shown for a query, plus an optional presentation
 * preview, from client, server, upload or batch query models. Every loader writes into the one
 * Nodes collection that the view observes. CreateTableNodes is the shared step that turns data
 * sources into table nodes. Most loaders clear Nodes first, but LoadQueryViewModel only appends.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;


namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    public class QueryStructureViewModel : ViewModelBase
    {
        /// <summary>
        /// Readonly so that bindings to Nodes keep the same collection; loaders clear and refill it
        /// instead of replacing it.
        /// </summary>
        private readonly ObservableCollection<NodeBase> _nodes = new ObservableCollection<NodeBase>();
        private PresentationPreviewBase _presentation;

        /// <summary>
        ///     Top level nodes for the tree.
        /// </summary>
        public ObservableCollection<NodeBase> Nodes
        {
            get { return _nodes; }
        }

        public PresentationPreviewBase Presentation
        {
            get
            {
                return _presentation;
            }
            set
            {
                Set(() => Presentation, ref _presentation, value);
            }
        }

        private void LoadPresentation(NewClientQuery query)
        {
            // Reset first so that a query without a formula presentation leaves no stale preview
            // from an earlier load.
            Presentation = null;
            if (query.Presentation is NewFormula)
            {
                // Only formula presentations get a preview, which shows the formula with labels
                // taken from query.Formula.
                var labels = query.Formula.FormulaInLabels;
                Presentation = new FormulaPresentationPreview()
                {
                    Formula = labels
                };
            }
        }

        /// <summary>
        /// Loads a precooked query based on a base model.
        /// </summary>
        /// <param name="queryModel"></param>
        public void LoadClientQueryModel(ClientQuery queryModel)
        {
            // First create the new viewmodel
            var loader = new NewQueryStructureLoader();
            // The loader turns the stored ClientQuery into the NewClientQuery shape that the tree
            // builder reads.
            var clientQuery = loader.Load(queryModel); 
            LoadClientQueryViewModel(clientQuery);
        }

        public void LoadClientQueryViewModel(NewClientQuery newQuery)
        {

            _nodes.Clear();
            // create nodes for the tree.
            foreach (var connection in newQuery.Queries.GroupBy(q=>q.ConnectionName))
            {
                // Queries are grouped by connection name, so two queries on the same connection
                // share one node whose tables are the data sources of both, in query order.
                var connectionNode = new ConnectionNode(connection.Key, CreateTableNodes(connection.SelectMany(con=>con.DataSources)));
                _nodes.Add(connectionNode);
            }

            LoadPresentation(newQuery);
        }

        public void LoadQueryViewModel(NewQuery server)
        {
            var connectionNode = new ConnectionNode(server.ConnectionName, CreateTableNodes(server.DataSources));

            _nodes.Add(connectionNode);
        }

        private static List<TableNode> CreateTableNodes(IEnumerable<NewDataSource> dataSources)
        {
            // Each data source becomes one TableNode, and ToList snapshots its fields and filters
            // so the node holds its own lists.
            return dataSources.Select(ds => new TableNode(ds, ds.Fields.ToList(), ds.Filters.ToList())).ToList();
        }
        public void LoadUploadQuery(UploadQuery uploadQuery)
        {
            var newQuery = new NewUploadQueryStructureLoader().Load(uploadQuery);

            _nodes.Clear();
            Presentation = null;
            // Unlike LoadClientQueryViewModel, templates are not grouped: each adds its own
            // connection node even when names repeat.
            foreach (var uploadTemplateQuery in newQuery.UploadTemplates)
            {
                var query = uploadTemplateQuery.Query;
                var connectionNode = new ConnectionNode(query.ConnectionName, CreateTableNodes(query.DataSources));
                _nodes.Add(connectionNode);
            }
        }

        public void LoadBatchTask(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.BatchTask batchTask)
        {
            // Each batch statement becomes one titled step under a single root, and the title
            // depends on the statement type.
            var root = new BatchRootNode(batchTask.GetAllStatements().Select(stat =>
            {
                var title = "";
                if (stat is CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.UploadStatement)
                    title = "Upload: " + ((CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.UploadStatement)stat).Title;
                else if (stat is CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.RefreshStatement)
                {
                    var controlName = ((CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.RefreshStatement)stat).ControlName;
                    // A refresh with no control name reads as "Refresh all".
                    if (string.IsNullOrEmpty(controlName))
                        controlName = "all";
                    title = "Refresh " + controlName;
                }
                else if (stat is CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.SetTextStatement)
                {
                    var set = (CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.SetTextStatement)stat;
                    title = string.Format("Set '{0}' in '{1}'", set.Text, set.ControlName);
                }
                else if (stat is CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ShowMessageStatement)
                {
                    var message = (CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.ShowMessageStatement)stat;
                    title = string.Format("Display '{0}' ", message.Message);
                }
                else title = "Step " + stat.GetType().Name;
                // Statement types not matched above fall back to "Step " plus their runtime type
                // name.
                return new BatchStepNode(title);
            }).ToList());
            // Nodes are cleared only after every title is built, so an exception while building
            // leaves the previous tree in place.
            _nodes.Clear();
            Presentation = null;
            _nodes.Add(root);
        }
    }
}
