using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Atlas5Upgrade.Atlas6
{
    /// <summary>
    /// Atlas 6 document helpers of the upgrade.
    /// </summary>
    public static class Atlas6Utility
    {
        /// <summary>
        /// Adds the query to the project under its content control title and a visible page
        /// showing it as a table.
        /// </summary>
        public static Page AddQueryAsPage(Project project, ClientQuery query)
        {
            project.ContentIdToPresentationQueryDict[query.ContentControlTitle] = query;
            var canvas = new Canvas();
            canvas.DiagramNodes.Add(new DiagramNode { Content = new TableContent { Title = query.ContentControlTitle, ReportBinding = query.Report } });
            var page = new Page { Title = query.ContentControlTitle, IsVisible = true, Layout = canvas, TabIndex = project.Pages.Count };
            project.Pages.Add(page);
            return page;
        }

        /// <summary>
        /// The output columns of a report; all columns of another presentation.
        /// </summary>
        public static IEnumerable<ReportColumn> GetReportOutputColumns(ClientQuery query)
        {
            var report = query.Report as ReportPresentation;
            return report != null ? report.OutputColumns : query.Report.GetAllColumns();
        }

        /// <summary>
        /// Every data source of every server query of the query's master queries.
        /// </summary>
        public static IEnumerable<DataSource> EnumerateDataSources(this ClientQuery query)
        {
            return query.UnionQuery.MasterQueries.SelectMany(masterQuery => masterQuery.ServerQueries).SelectMany(serverQuery => serverQuery.DataSourcesList);
        }

        /// <summary>
        /// True when a data source of the query reads a cache.
        /// </summary>
        public static bool IsQueryUsingCache(ClientQuery query)
        {
            return query.EnumerateDataSources().Any(dataSource => dataSource.DataSourceType == DataSourceType.Cache);
        }
    }
}
