/*
 * A strategy base that lets ReportTreeWalker lay out columns and leaf rows for each kind of
 * presentation. Create maps the query's presentation type to the list or cross-tab subclass and
 * throws NotSupportedException for any other type. GetReport returns the query's Report for both.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
    public abstract class ReportType
    {
        public abstract void BuildOutputColumns(
            ReportTreeWalker walker,
            out List<ColumnDefinition> columnDefinitions,
            out List<ColumnGroup> columnGroups
            );
        public abstract List<ColumnDefinition> BuildErrorOutputColumns(ClientQuery query);

        /// <summary>
        /// Called for each childless node reached after the row groups. row holds the group values
        /// filled in so far.
        /// </summary>
        public abstract void BuildFromNodeDataRows(ReportTreeWalker walker, Node parentNode, object[] row);

        public ReportPresentationBase GetReport(ClientQuery query)
        {
            return query.Report;
        }

        public static ReportType Create(ClientQuery query)
        {
            if (query.GetPresentationType() == typeof(ReportPresentation))
            {
                return new ListReportType();   
            }
            if (query.GetPresentationType() == typeof(PivotPresentation))
            {
                return new CrossTabReportType();
            }
            throw new NotSupportedException("Unsupported report type: " + query.GetPresentationType());
        }
    }
}
