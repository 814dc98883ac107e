/*
 * Represents one page in the context pane, and running it refreshes that page's content. For each
 * container on the page's active layout that shows content with a saved query of the same id, the
 * query is resolved and run again through the controller. The result is turned into a new view
 * model: text for formulas, and a table, pivot, sparkline table or chart for the other
 * presentations. That view model replaces the container's displayed content under the old
 * content's id. Problems in one container are written to that container's Error, while failures
 * outside that per-container handling end the run and set ErrorMessage.
 */
using System;
using System.Data;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.Report;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts;
using System.ServiceModel;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane
{
    public class PageContextItemViewModel : ContextItemViewModelBase
    {
        /// <summary>
        /// Context pane that owns this item; it is set once by the constructor.
        /// </summary>
        public ContextPaneViewModel Parent { get; private set; }

        public PageContextItemViewModel(PageViewModel page, ContextPaneViewModel parent)
        {
            Parent = parent;
            Page = page;
        }

        public PageViewModel Page { get; set; }

        /// <summary>
        /// Reads and writes go straight through to the page, so the page stays the only store of
        /// the title.
        /// </summary>
        public override string Title
        {
            get
            {
                return Page.Title;
            }
            set
            {
                Page.Title = value;
                // Raised after the page is updated, so listeners read the new value.
                RaisePropertyChanged(() => Title);
            }
        }

        public override void Run(IAtlasController atlas)
        {
            try
            {
                // Only containers that show something are visited, so UpdateContent can rely on
                // the old content being non-null.
                foreach (var container in Page.ActiveLayout.GetContents().Where(container => container.DisplayedContent != null))
                {
                    var name = container.DisplayedContent.Id;
                    // The displayed content's id is the key for the saved query; content with no
                    // matching query is left as it is.
                    var query = Page.Project.DocumentQueryManager.GetQuery(name);
                    if (query != null)
                    {
                        UpdateContent(atlas, query, container);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in this loop, including one from reference resolution in
                // UpdateContent, ends the loop, so later containers are not refreshed.
                ErrorMessage = ex.Message;
            }
        }

        private void UpdateContent(IAtlasController atlas, ClientQuery query, IContentContainer container)
        {
            var existing = container.DisplayedContent;
            // The fallback is attached to a fresh resolver for each container, and the lambda
            // captures this item and the controller.
            var resolver = atlas.Core.GetReferenceResolver();
            // Called for a name the resolver cannot resolve itself; it answers with the
            // controller's parameter value, or returns an unresolved result when the page chain is
            // incomplete or no parameter is found.
            resolver.FallbackResolve = (string name) =>
            {
                var r = new ResolveControlResult();
                if (Page != null && Page.Project != null && Page.Project.DocumentQueryManager != null)
                {
                    var resolvedParameter = atlas.ResolveParameter(name);
                    if (resolvedParameter != null)
                    {
                        r.IsResolved = true;
                        r.Values.Add(resolvedParameter.Value);
                    }
                }

                return r;
            };

            var result = resolver.ResolveQuery(query, true);
            // When nothing is missing the error is set to an empty string, which clears an error
            // left by an earlier run.
            var e = result.MissingReferences.Any() ? result.GetError() : string.Empty;
            container.Error = e;

            try
            {
                ContentViewModelBase content = null;
                if (query.Presentation is FormulaPresentation)
                {
                    var tb = query.Formula;
                    string value;
                    switch (tb.Type)
                    {
                        case FormulaType.Balance:
                            var res = atlas.RunBalanceFormula(query);
                            value = tb.Style.FormatBalance(res);
                            break;
                        case FormulaType.Column:
                            value = atlas.RunColumnFormula(query);
                            break;
                        default:
                            // Any other formula type lands in the catch below and shows up as the
                            // container's error.
                            throw new ArgumentOutOfRangeException();
                    }

                    // Old text content is reused and updated in place; a new one is created only
                    // when the container showed something else.
                    var textContent = existing as TextContentViewModel ?? new TextContentViewModel {Text = value, Id = query.ContentControlTitle};
                    textContent.Text = value;
                    textContent.Id = query.ContentControlTitle;
                    content = textContent;
                }
                else
                {
                    // Column labels are updated before the union query runs.
                    RunQueryBase.UpdateColumnLabels(query, atlas);
                    var result2 = atlas.RunUnionQuery(query.UnionQuery);
                    if (query.Presentation is ReportPresentation)
                    {
                        var writer = new ReportWriter();
                        writer.Write(query, result2);
                        var dt = writer.DataTable;
                        var cols = writer.ReportColumns;
                        var reportGroups = writer.Groups;
                        var vm = new TableContentViewModel(dt, cols, reportGroups) {ReportBinding = (ReportPresentation) query.Report};
                        content = vm;

                        // When the container showed a table before, that old table's ApplyStyle is
                        // called with the new view model.
                        var table = existing as TableContentViewModel;
                        if (table != null)
                        {
                            table.ApplyStyle(vm);
                        }
                    }
                    else if (query.Presentation is PivotPresentation)
                    {
                        // Pivots in the sparkline layout become a table view model, and every
                        // other pivot layout becomes a PivotViewModel.
                        if (((PivotPresentation) query.Presentation).Style.Layout == ReportLayout.Sparklines)
                        {
                            var table = container.DisplayedContent as TableContentViewModel;
                            var vm = new SparkPivotWriter().Write(result2, query);

                            content = vm;
                            // This id is overwritten below by the old content's id.
                            content.Id = query.ContentControlTitle;

                            if (table != null)
                            {
                                table.ApplyStyle(vm);
                            }
                        }
                        else
                        {
                            var writer = new PivotWriter();
                            writer.Write(query, result2);
                            content = new PivotViewModel(writer.DataTable, writer.SideColumns, writer.TopColumns, writer.ValueColumns);
                        }
                    }
                    else if (query.Presentation is ChartPresentation)
                    {
                        var model = ChartContentViewModel.Create(query, result2);
                        content = model.SetTitle(query.ContentControlTitle);
                    }
                    else
                    {
                        // Presentations not handled here clear the container.
                        content = null;
                    }
                }

                if (content != null)
                {
                    // The new content takes the id of the content it replaces, so the next Run
                    // finds the same saved query again.
                    content.Id = existing.Id;
                }
                container.DisplayedContent = content;
            }
            catch (Exception e2)
            {
                // Errors in running the query or building the view leave the old content in place
                // and show the message on the container.
                container.Error = e2.Message;
            }
        }
    }
}
