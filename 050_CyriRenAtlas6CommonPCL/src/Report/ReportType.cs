/*
 * Chooses how a query's report columns split into side, top and value groups, based on its
 * presentation type. Create maps a report presentation to ListReportType and a pivot presentation
 * to CrossTabReportType; GetColumnGroups then fills the three out arrays, resolving each column's
 * data-row position through the supplied lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.Report
{
	public abstract class ReportType
	{
		// Get the different column groups we need in our report
		public abstract void GetColumnGroups(ClientQuery query, Dictionary<Column, int> reportColumnToRowIndexLookup, out ColumnGroup[] sideColumns, out ColumnGroup[] topColumns, out ValueColumnGroup[] valueColumns);

		// Creates the report type matching the presentation type of the query
		public static ReportType Create(ClientQuery query)
		{
			// Exact type equality, so a subclass of ReportPresentation would not match here.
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

		public ReportPresentationBase GetReport(ClientQuery query) {
			return query.Report;
		}
	}

	public class ListReportType : ReportType
	{
		public override void GetColumnGroups(ClientQuery query, Dictionary<Column, int> reportColumnToRowIndexLookup, out ColumnGroup[] sideColumns, out ColumnGroup[] topColumns, out ValueColumnGroup[] valueColumns)
		{
			// The cast throws InvalidCastException if query.Report is not a ReportPresentation.
			ReportPresentation report = (ReportPresentation) GetReport(query);

			//Generate row headers
			sideColumns = report.OutputColumns.Where(col => col.SortOrder != SortOrder.None).Select(column => new ColumnGroup(column, reportColumnToRowIndexLookup[column.Column])).ToArray();

			// List reports use only row headers, so top and value groups are empty arrays rather
			// than null.
			topColumns = new ColumnGroup[0];
			valueColumns = new ValueColumnGroup[0];
		}
	}
}
