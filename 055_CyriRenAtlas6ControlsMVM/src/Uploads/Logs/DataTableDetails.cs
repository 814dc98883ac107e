/*
 * A table whose rows are DataRowDetails, so new rows can hold a Details list. HasData reports
 * whether any rows exist, and MessageType labels the whole table.
 */
using CyriRen.Atlas6.Controls.MVM.Uploads.Result;
using System;
using System.Data;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Logs
{
    public class DataTableDetails : DataTable
    {
        public bool HasData => Rows.Count > 0;
        public LogMessageType MessageType { get; set; }

        protected override Type GetRowType()
        {
            return typeof(DataRowDetails);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new DataRowDetails(builder);
        }
    }
}
