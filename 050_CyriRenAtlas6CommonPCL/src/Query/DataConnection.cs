using System;
using System.Collections.Generic;
using System.Diagnostics;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    /// <summary>
    /// This class contains a set of settings that will be used when concerning 
    /// a specific connection to a data source
    /// </summary>
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(DataConnection))]
    public class DataConnection : IDataConnection
    {
        //--------------------------------------------
        // Name     : DataConnection
        // Purpose  : Default constructor.
        // Created  : 14-Feb-2013
        //--------------------------------------------
        public DataConnection()
        {
        }

        //--------------------------------------------
        // Name     : DataConnection
        // Purpose  : This is the local document connection name
        // Created  : 6-May-2013
        //--------------------------------------------
        private const string DOCUMENT_CONNECTION_NAME = "LocalDocument";

        //--------------------------------------------
        // Name     : ConnectionName
        // Purpose  : This property will store the name of
        //          the data connection
        // Created  : 14-Feb-2013
        //--------------------------------------------
        [DataMember]
        private string _name = string.Empty;

        //--------------------------------------------
        // Name     : Attributes
        // Purpose  : This property will store the attributes of
        //          the data connection
        // Created  : 14-Feb-2013
        //--------------------------------------------
        [DataMember]
        private Dictionary<string, string> _attributes = new Dictionary<string, string>();


        //--------------------------------------------
        // Name     : DataConnection
        // Purpose  : Constructor
        // Created  : 18-Feb-2013
        //--------------------------------------------
        public DataConnection(Service service)
        {
            Name = service.InstanceName;
        }


        /// <summary>
        /// Never returns null: a null name, for example after deserialization, is replaced with an
        /// empty string and stored.
        /// </summary>
        public string Name
        {
            get { return _name ?? (_name = string.Empty); }
            set { _name = value; }
        }


        public Dictionary<string, string> Attributes
        {
            [DebuggerStepThrough]
            get { return _attributes; }
            [DebuggerStepThrough]
            set { _attributes = value; }
        }

        /// <summary>
        /// Missing attributes read as an empty string rather than throwing.
        /// </summary>
        public string Attribute(string attributeName)
        {
            if (!Attributes.ContainsKey(attributeName))
            {
                return string.Empty;
            }
            return Attributes[attributeName];
        }

        //--------------------------------------------
        // Name     : CreateLocalDocumentConnection
        // Purpose  : This function create a special data connection
        //          that is for our local document.
        // Created  : 6-May-2013
        //--------------------------------------------
        public static DataConnection CreateLocalDocumentConnection()
        {
            return new DataConnection()
            {
                Name = DOCUMENT_CONNECTION_NAME,
            };
        }

        //--------------------------------------------
        // Name     : IsLocal
        // Purpose  : This property will state whether this connection type
        //            is local based on it's name.
        // Created  : 6-May-2013
        //--------------------------------------------
        public bool IsLocal
        {
            // A connection is local only when its name matches the local document name exactly,
            // with case counted.
            get
            {
                return Name?.Equals(DOCUMENT_CONNECTION_NAME) ?? false;
            }
        }


    }
}
