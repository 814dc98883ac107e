using System;
using System.Windows;
using System.Windows.Controls;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;


namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Column selection control for summary forms and reports
    /// </summary>
    public class AtlasUserContentControlSummaryColumnSelection : AtlasUserContentControlReportColumnSelection
    {
        public AtlasUserContentControlSummaryColumnSelection()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="host">If the columns are for a form then it contains one field selection control to preview the output to</param>
        public AtlasUserContentControlSummaryColumnSelection(AtlasUserControlBase host)
            : base(host)
        {
        }

        /// <summary>
        /// Updates the aggregates in such a way that it is compatible with the type of the
        /// form/report.
        /// </summary>
        /// <param name="query"></param>
        protected override void UpdateControlQuery(Query query)
        {
            // The base update runs first, and the aggregation pass below then adjusts the output
            // fields it leaves on the primary data source.
            base.UpdateControlQuery(query);

            // For report summary type we do not need to make any changes
            if ((QueryType) _host.QueryType != QueryType.Report)
            {
                var dataSource = query.PrimaryDataSource;
                foreach (FieldOutputField fieldOutputField in dataSource.OutputFields.Values)
                {
                    // Only numeric fields whose Type is exactly "Real" and that have no
                    // aggregation get SUM. For example, a Real field with None becomes SUM, a Real
                    // field with another aggregation keeps it, and a numeric field of another type
                    // stays None.
                    if (fieldOutputField.isNumeric() &&
                        fieldOutputField.Type.Equals("Real") &&
                        (fieldOutputField.Aggregation == Aggregation.None))
                    {
                        fieldOutputField.Aggregation = Aggregation.Sum;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the default column group defined in the AOT before the default
        /// columns are added to the current query.
        /// </summary>
        /// <param name="query">Current query.</param>
        protected override void UpdateQueryWithDefaultColumns(Query query)
        {
            // For report summary type we do not need to change the default group
            if ((QueryType) _host.QueryType != QueryType.Report)
            {
                DataSource ds;
                // When the shared static query is set, its primary data source decides the table.
                // The passed query still supplies the data connection name.
                if (AtlasUserContentControlBase._query != null)
                {
                    ds = AtlasUserContentControlBase._query.PrimaryDataSource;
                }
                else
                {
                    ds = query.PrimaryDataSource;
                }
                CyriRen.Atlas40.AtlasCommon.AxType.Aot tableAotNode =
                    _host.Client.AotByName(query.DataConnection.Name, ds.Name);
                
                // Prefers the AtlasSimpleSummary group when the table's AOT node defines it,
                // otherwise AutoReport. For reports, DefaultGroup is left as it was.
                if (tableAotNode.Groups.ContainsKey("AtlasSimpleSummary"))
                    this.DefaultGroup = "AtlasSimpleSummary";
                else
                    this.DefaultGroup = "AutoReport";
            }

            // Runs after the group choice, so the base adds columns from the DefaultGroup chosen
            // above.
            base.UpdateQueryWithDefaultColumns(query);
        }
    }
}
