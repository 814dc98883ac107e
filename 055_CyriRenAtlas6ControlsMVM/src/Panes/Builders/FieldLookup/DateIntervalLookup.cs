using CyriRen.Atlas6.Common.Extensions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using System.Data;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup
{
    /// <summary>
    /// Allow the user to enter a date interval during RUNTIME. 
    /// For example, user may want to browse a listing for "Receivables" over the last 30 days.
    /// Rather than specify the dates under "Fields", they can choose the appropriate interval "Last 30 days"
    /// during run-time
    /// </summary>
    public class DateIntervalLookup : ILookupRule
    {
        /// <summary>
        /// Applies only to Date or DateTime fields on the four desktop data platforms listed; any
        /// other platform or type falls through to another rule.
        /// </summary>
        public bool IsApply(FieldLookupViewModel context)
        {
            var connection = context.Atlas.Client.GetDataConnection(context.Connection);

            var isPlatformSupported =
                connection.DataPlatform.Equals(DataPlatform.DesktopFlatFile) ||
                connection.DataPlatform.Equals(DataPlatform.DesktopBelvorN) ||
                connection.DataPlatform.Equals(DataPlatform.DesktopOdbc) ||
                connection.DataPlatform.Equals(DataPlatform.DesktopTrailBalance);

            var fieldType = context.EntityField.GetFieldType();

            // The type name is matched exactly and case-sensitively, so "date" or "Datetime" would
            // not match.
            return isPlatformSupported && ( fieldType.Equals("Date") || fieldType.Equals("DateTime") );
        }

        public DataTable RunLookup(FieldLookupViewModel context)
        {
            // Returns an empty table: no rows are fetched, and the interval is picked at run time
            // instead.
            return new DataTable();
        }
    }
}
