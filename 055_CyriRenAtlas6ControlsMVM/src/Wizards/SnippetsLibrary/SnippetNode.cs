/*
 * Represents one saved snippet in the snippets library. It reads the snippet's first query to pick
 * a presentation type and to gather the server queries behind it, which UsesDataSource then
 * searches by connection and data source name. Selection and visibility raise change notifications
 * for the view, and a preview command forwards to a callback the owner supplies. Static helpers
 * map client and upload queries to presentation types, and build design-time samples or nodes from
 * a file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight; // Base class for observable objects.
using GalaSoft.MvvmLight.Command;

using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    /// <summary>
    /// Each node represents a snippet.
    /// </summary>
    public class SnippetNode : ViewModelBase
    {
        private bool _isSelected;
        private bool _isVisible;

        public SnippetNode(SnippetFileInfo file, AtlasSnippet snippet)
        {
            File = file;
            Snippet = snippet;

            // Starts empty so that UsesDataSource works even when there is no snippet or its query
            // holds no server queries.
            ServerQueries = new List<IServerQuery>();

            if (File != null)
            {
                // Title is the file name without folder or extension, e.g. "Sales.xml" gives
                // "Sales"; with no file it stays null unless set later.
                Title = Path.GetFileNameWithoutExtension(file.FileName);
            }
            
            if (Snippet != null)
            {
                // Only the first query decides the type; with no queries, or a type not matched
                // below, SnippetType keeps its default value.
                var query = Snippet.Queries.FirstOrDefault();

                if (query is ClientQuery)
                {
                    var cq = (ClientQuery)query;
                    SnippetType = GetQuerySnippetType(cq);

                    // A client query's server queries are collected from every master query of its
                    // union query, flattened in order.
                    foreach (var s in cq.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
                    {
                        ServerQueries.Add(s);
                    }
                }
                else if (query is UploadQuery)
                {
                    var uq = (UploadQuery)query;
                    SnippetType = GetUploadSnippetType(uq);

                    // An upload snippet contributes the query of each of its templates.
                    foreach (var s in uq.UploadTemplates.Select(template => template.Query))
                    {
                        ServerQueries.Add(s);
                    }
                }
                else if (query is BatchTask)
                {
                    // Batch tasks add no server queries, so UsesDataSource is false for them.
                    SnippetType = SnippetPresentationType.BatchTask;
                }
            }
        }

        public SnippetFileInfo File { get; set; }
        public AtlasSnippet Snippet { get; set; }
        private Action<SnippetNode> SelectedCallback { get; set; }

        public string Title { get; set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // The callback runs only when the value actually changed to true; re-selecting an
                // already selected node does nothing.
                if (SetIsSelected(value))
                {
                    if (value && SelectedCallback != null)
                    {
                        SelectedCallback.Invoke(this);
                    }
                }
            }
        }

        public string DirectoryName { get; set; }
        /// <summary>
        /// Lets callers change selection with change notification but without triggering
        /// SelectedCallback; returns whether the value changed, as reported by Set.
        /// </summary>
        public bool SetIsSelected(bool value)
        {
            return Set(() => IsSelected, ref _isSelected, value);
        }

        public List<IServerQuery> ServerQueries { get; set; }

        /// <summary>
        /// Checks to see if the snippet uses the datasource.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="dataSourceName"></param>
        /// <returns></returns>
        public bool UsesDataSource(string connection, string dataSourceName)
        {
            // Matches both names with case-sensitive ordinal string equality: a server query on
            // connection "Main" counts only if one of its data sources is named exactly
            // dataSourceName.
            return ServerQueries.Where(s=>s.DataConnection.Name.Equals(connection)).SelectMany(s=>s.DataSourcesList).Any(ds=>ds.Name.Equals(dataSourceName));
        }

        /// <summary>
        /// Returns the type of presentation of a snippet. Defaults to report list.
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public static SnippetPresentationType GetQuerySnippetType(ClientQuery query)
        {
            // Starts at ReportList, which is returned for any presentation not matched below,
            // including null.
            var presentation = SnippetPresentationType.ReportList;

            if (query.Presentation is ReportPresentation)
            {
                // Only List_Totals reports count as a list; every other report type maps to
                // ReportSummary.
                presentation = ((ReportPresentation)query.Presentation).Type == ReportType.List_Totals ? SnippetPresentationType.ReportList : SnippetPresentationType.ReportSummary;
            }
            else if (query.Presentation is PivotPresentation)
            {
                // Pivot type Pivot becomes a pivot table; any other pivot type becomes a matrix.
                presentation = ((PivotPresentation)query.Presentation).Type == PivotType.Pivot
                   ? SnippetPresentationType.ReportPivotTable
                   : SnippetPresentationType.ReportMatrix;
            }
            // Formulas
            else if (query.Presentation is FormulaPresentation)
            {
                // Table formulas map to Table, and all other formula types map to Balance.
                presentation = ((FormulaPresentation)query.Presentation).Type == FormulaType.Table ? SnippetPresentationType.Table : SnippetPresentationType.Balance;
            }
            // Lookup
            else if (query.Presentation is LookupPresentation)
            {
                presentation = SnippetPresentationType.Lookup;
            }
            // Charts
            else if (query.Presentation is ChartPresentation)
            {
                var ptype = ((ChartPresentation)query.Presentation).Type;
                
                // The chart's snippet type is converted by name, so Enum.Parse throws an
                // ArgumentException if that name has no member in SnippetPresentationType.
                presentation = (SnippetPresentationType)Enum.Parse(typeof(SnippetPresentationType), ChartOperations2.GetChartSnippetType(ptype).ToString());
            }
            return presentation;
        }

        /// <summary>
        /// Returns the type of presentation for each type of upload query.
        /// </summary>
        /// <param name="upload"></param>
        /// <returns></returns>
        public static SnippetPresentationType GetUploadSnippetType(UploadQuery upload)
        {
            SnippetPresentationType presentation;
            // Insert maps to Append and Delete to Replace; both reverse-reversal types share
            // Journal, and any other query type throws.
            switch (upload.QueryType)
            {
                case QueryType.Insert:
                    presentation = SnippetPresentationType.Append;
                    break;
                case QueryType.Delete:
                    presentation = SnippetPresentationType.Replace;
                    break;
                case QueryType.Update:
                    presentation = SnippetPresentationType.Update;
                    break;
                case QueryType.FormulaBasedReverseReversals:
                case QueryType.MultiLinedReverseReversals:
                    presentation = SnippetPresentationType.Journal;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return presentation;
        }
        public SnippetPresentationType SnippetType { get; set; }
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                Set(() => IsVisible, ref _isVisible, value);
            }
        }

        public Action<SnippetNode> PreviewCallback { get; set; }

        /// <summary>
        /// Each read builds a new RelayCommand; it can execute only while PreviewCallback is set,
        /// and passes this node to it.
        /// </summary>
        public RelayCommand PreviewCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    PreviewCallback.Invoke(this);
                },
                                        () => PreviewCallback != null);
            }
        }

        public DateTime LastWrite { get; set; }
        public string Workspace { get; set; }

        /// <summary>
        /// Title and SnippetType are set after construction, overriding whatever the constructor
        /// derived from the empty snippet.
        /// </summary>
        public static SnippetNode CreateSample(string name, SnippetPresentationType type)
        {
            var query = new AtlasSavedQuery();
            query.Name = name;

            return new SnippetNode(new SnippetFileInfo(query, name),  new AtlasSnippet())
                               {
                                   Title = name,
                                   SnippetType = type
                               };

        }
        
        public static List<SnippetNode> CreateSamples(string workspaceTitle)
        {
            // group flips between 1 and 0 for each value in the order Enum.GetValues returns them:
            // the first sample goes to "Group 1", the second to "Group 0", the third to "Group 1"
            // again.
            var group = 0;
            // One visible sample node is created per SnippetPresentationType value, named "Snippet
            // " plus the value's name, all tagged with the given workspace title.
            return Enum.GetValues(typeof(SnippetPresentationType)).OfType<SnippetPresentationType>().Select(type =>
                                                                                          {
                                                                                              var name = "Snippet " +
                                                                                                         type.ToString();
                                                                                              group = (group + 1)%2;
                                                                                              var query = new AtlasSavedQuery();
                                                                                              query.Name = name;
                                                                                              return
                                                                                                  new SnippetNode(
                                                                                                      new SnippetFileInfo(query, name),
                                                                                                      new AtlasSnippet())
                                                                                                      {

                                                                                                          Title = name,
                                                                                                          SnippetType =
                                                                                                              type,
                                                                                                          IsVisible = true,
                                                                                                          DirectoryName =
                                                                                                              "Group " + group,
                                                                                                          Workspace = workspaceTitle
                                                                                                      };
                                                                                          }).ToList();
        }

        public static SnippetNode Create(string fileName, AtlasSnippet snippet)
        {
            SnippetFileInfo fileInfo = null;
            // A null or empty file name yields a node with no file info, so its Title stays null.
            if (!string.IsNullOrEmpty(fileName))
            {
                // The saved query's name is the bare file name, e.g. "Dir\Sales.xml" gives
                // "Sales", while the full fileName is kept in the file info.
                fileInfo = new SnippetFileInfo(new AtlasSavedQuery() { Name = Path.GetFileNameWithoutExtension(fileName)}, fileName);
            }
            return new SnippetNode(fileInfo, snippet);
        }
    }

}
