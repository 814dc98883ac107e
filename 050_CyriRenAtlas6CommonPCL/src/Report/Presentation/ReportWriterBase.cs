/*
 * Base for report output formats. Write stores the query, builds a ReportBuilder tree from the
 * query result, and hands it to a ReportTreeWalker. The walker calls back into the abstract Write*
 * methods, which each format overrides to produce its own output. WriteError takes a separate
 * path: it sets IsWritingError and has the walker write an error report instead of walking data.
 * ClientQuery is assigned before either walk starts, so overrides can read it during the
 * callbacks.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Common.PCL.Report.Presentation
{
	/// <summary>
	/// Used to stream the output of a report to a specific format.
	/// </summary>
	public abstract class ReportWriterBase
	{
        protected const string EmptyTableHeader = "(blank)";
        protected const string NullTableHeader = "(null)";
	    
        #region Abstract methods
        /// <summary>
        /// Receives the final column definitions before any rows arrive. Derived writers keep them
        /// in OutputColumns.
        /// </summary>
        public abstract void WriteStartReport(List<ColumnDefinition> outputColumns);
		public abstract void WriteEndReport();
		public abstract void WriteReportTitle(string title);
		public abstract void WriteStartGroup(ReportGroup reportGroup);
        public abstract void WriteGroupHeader(ReportGroup reportGroup, object[] headerRow, int groupIndex);
        public abstract void WriteGroupTotal(ReportGroup reportGroup, object[] groupHeader, object[] groupTotals, int groupNestedIndex);
		public abstract void WriteEndGroup(ReportGroup reportGroup);
		public abstract void WriteStartTable();
        public abstract void WriteTableColumnHeaders(List<ColumnDefinition> columnHeaders);
		public abstract void WriteEndTable();
        public abstract void WriteDataRow(object[] row);
		public abstract void WriteTableTotals(object[] total);
        public abstract void WriteGrandTotal(ReportGroup topMostGroup, object[] totals);
        #endregion
	    
        #region Protected Properties
        protected ClientQuery ClientQuery { get; private set; }       
        #endregion
        
        #region Protected methods
        protected string[] GenerateColumnHeaders(List<ColumnDefinition> columnDefinitionList, ReportBuilder reportBuilder, Func<ReportColumn, object, object> formatColumnData)
        {
            // Delegates to the shared helper. Passing a null builder turns off value labels in
            // matrix headers.
            return ReportWriterHelper.GenerateColumnHeaders(columnDefinitionList, reportBuilder, formatColumnData);
        }
        #endregion
        #region Public methods
        //For the power point report, this method is overridden
        protected virtual void WriteReport(ReportBuilder reportBuilder)
        {
            // A new walker is made for each report, so walker state is not shared between writes.
            var walker = new ReportTreeWalker();
            walker.WalkTree(reportBuilder, this);
        }

        public void Write(ClientQuery query, IQueryResult result)
        {
            // Set before the tree is built, because writers such as the PowerPoint one read
            // ClientQuery while the walk is running.
            ClientQuery = query;
            var builder = ReportBuilder.Create(query);
            builder.BuildTree(query, result);
            WriteReport(builder);
        }

        /// <summary>
        /// Filled in by the derived writer when the report starts, and later used to size the
        /// output.
        /// </summary>
        public List<ColumnDefinition> OutputColumns { get; set; }

        /// <summary>
        /// Does nothing by default. Formats that show a placeholder for empty results override it.
        /// </summary>
        public virtual void WriteNoData()
        {
        }

        protected bool IsWritingError { get; set; }

        public void WriteError(ClientQuery query, string error)
        {
            ClientQuery = query;
            // Lets derived writers tell an error report apart from a normal one while the same
            // callbacks run.
            IsWritingError = true;
            var walker = new ReportTreeWalker();
            walker.WriteError(query, error, this);
        }

        public void WriteError(ClientQuery query)
        {
            ClientQuery = query;
            IsWritingError = true;
            var walker = new ReportTreeWalker();
            walker.WriteError(query, this);
        }
        #endregion
    }
}
