/*
 * A data row that also carries a list of detail strings; it is built from a row builder that a
 * table supplies.
 */
using System.Collections.Generic;
using System.Data;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Logs
{
    public class DataRowDetails: DataRow
    {
        protected internal DataRowDetails(DataRowBuilder builder)
            : base(builder)
        {
        }

        public List<string> Details { get; set; }
    }
}
