/*
 * Base for Excel report writers that holds the label texts for group, table and grand total rows
 * and empty reports, the list of table block offsets that subclasses fill, and the root group
 * offset. Subclasses must return the whole report as a two-dimensional array from GetData.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.Report;
using CyriRen.Atlas6.Common.PCL.Report.Presentation;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public abstract class ReportWriterExcelBase : ReportWriterBase
    {
        protected const string GroupHeadersJoinSeparator = " - ";
        /// <summary>
        /// The group label fills {0}, so "EU" gives "EU Total".
        /// </summary>
        protected const string GroupTotalLabelFormat = "{0} Total";
        protected const string TableTotalLabel = "Total";
        protected const string GrandTotalLabelFormat = "Grand total {0}";
        protected const string NoDataLabel = "No data";
        protected const string GroupTotalLabelTotalValueFormat = "{0} {1}";

        /// <summary>
        /// Readonly field, so subclasses add entries to this one list rather than replacing it.
        /// </summary>
        private readonly List<ListObjectOffset> _listObjectOffsets = new List<ListObjectOffset>();


        public abstract object[,] GetData();

        public List<ListObjectOffset> ListObjectOffsets
        {
            get
            {
                return _listObjectOffsets;
            }
        }

        public GroupOffset RootGroup { get; set; }

      

    }

    
}
