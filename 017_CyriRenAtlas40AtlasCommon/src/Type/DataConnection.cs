/*
 * Describes a named connection through a string-to-string attribute map. It can be serialized both
 * by the Serializable mechanism and as a data contract, and Attribute reads a single setting
 * without failing on a missing name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using CyriRen.Atlas40.AtlasCommon.Properties;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
    [Serializable]
    [KnownType(typeof(DataConnection))]
    [DataContract]
    public class DataConnection : IDataConnection
    {
        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        [DataMember] private string _name = string.Empty;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Dictionary<string, string> Attributes
        {
            // DebuggerStepThrough makes the debugger step over these accessors instead of into
            // them.
            [DebuggerStepThrough]
            get { return _attributes; }
            [DebuggerStepThrough]
            set { _attributes = value; }
        }

        /// <summary>
        /// Returns an empty string for a name that is absent, so absent and explicitly empty values
        /// look the same. A null name makes ContainsKey throw.
        /// </summary>
        public string Attribute(string attributeName)
        {
            return Attributes.ContainsKey(attributeName) ? Attributes[attributeName] : string.Empty;
        }
    }
}
