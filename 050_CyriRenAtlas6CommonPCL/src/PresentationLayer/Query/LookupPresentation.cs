/*
 * Describes a lookup presentation: which value and column index to return, how the result is
 * inserted, and which report columns are involved.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    [DataContract(IsReference = true, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class LookupPresentation : IPresentation
    {
        [DataMember]
        public string ReturnValue { get; set; }

        [DataMember]
        public int ReturnColumnIndex { get; set; }

        [DataMember]
        public QueryInsertMethod InsertMethod { get; set; }

        [DataMember]
        private List<ReportColumn> _columns = new List<ReportColumn>();

        /// <summary>
        /// Recreates the column list when deserialization or the setter leaves it null.
        /// </summary>
        public List<ReportColumn> Columns { get { return _columns ?? (_columns = new List<ReportColumn>()); } set { _columns = value; } }
    }
}
