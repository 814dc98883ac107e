/*
 * Carries the server, master and client queries of one conversion, plus dictionaries from
 * old-format objects to the objects they were converted to. The lookup method does not read those
 * dictionaries; it searches the fields of the ServerQuery passed to it.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using Type5 = CyriRen.Atlas40.AtlasCommon.Type;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures
{
    public class QueryContext
    {
        public ServerQuery ServerQuery { get; set; }
        public MasterQuery MasterQuery { get; set; }
        public ClientQuery Query { get; set; }
        public bool IsUsingSnapshot { get; set; }

        // to store previous found objects
        public Dictionary<Type5.DataSource, DataSource> DataSources = new Dictionary<Type5.DataSource, DataSource>();
        public Dictionary<Type5.FieldOutputField, FieldOutputField> Fields = new Dictionary<Type5.FieldOutputField, FieldOutputField>();
        public Dictionary<Type5.Column, Column> Columns = new Dictionary<Type5.Column, Column>();


        #region Functions to find previously converted objects
        /// <summary>
        /// Matches on Key equality and returns the first match, or the default value when none; a
        /// field in server.Fields with a null Key throws.
        /// </summary>
        public FieldOutputField FindOutputField(Type5.FieldOutputField field5, ServerQuery server) {
            return server.Fields.FirstOrDefault(f => f.Key.Equals(field5.Key));
        }
        #endregion
    }
}
