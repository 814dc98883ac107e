/*
 * Holds a connection string as a dictionary that maps each lower-cased key to the whole
 * "key=value" segment, so lookups ignore the key's case while the output keeps the original text.
 * Subclasses map the abstract server and database slots to their own key names through SegmentKeys
 * and may supply default segments. The constructor parses any existing string and then applies a
 * config's server and database. Value adds missing defaults and joins the segments with
 * semicolons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common.ConnectionString
{
    public abstract class ConnectionStringBase : IConnectionString
    {
        protected string ConnectionStringFormat;
        /// <summary>
        /// Values are whole segments such as "Server=host", not bare values, and keys are the
        /// lower-cased segment names.
        /// </summary>
        protected Dictionary<string, string> ConnectionStringSegments = new Dictionary<string, string>();
        /// <summary>
        /// Defaults are keyed by the name in its original case, and Value lower-cases that name
        /// when comparing.
        /// </summary>
        protected Dictionary<string, string> DefaultConnectionStringSegments = new Dictionary<string, string>();
        
        public enum SegmentKey {
            DBServerName,
            DatabaseName
        }
        protected abstract Dictionary<SegmentKey, string> SegmentKeys { get; }

        /// <summary>
        /// Through the ServiceConfig setter, this constructor calls the overridden SegmentKeys
        /// before the subclass constructor body runs. Subclasses return static maps, so the map is
        /// already available at that point.
        /// </summary>
        protected ConnectionStringBase(string currentValue, ServiceConfig.IServiceConfigData config = null)
        {
            // A null or empty string leaves the segment dictionary empty.
            if (!string.IsNullOrEmpty(currentValue))
            {
                ConnectionStringSegments = ConnectionStringFactory.ConnectStringToDictionary(currentValue);
            }

            if (null != config)
            {
                ServiceConfig = config;
            }
        }

        public string Value
        {
            get
            {
                // For example, with the MsSql defaults and the input "Data Source=h;Packet
                // Size=8192", the "packet size" key is already present, so only the integrated
                // security and persist security info segments are added.
                var updateddictionary = DefaultConnectionStringSegments.Keys
                    .Where(key => false == ConnectionStringSegments.ContainsKey(key.ToLower()));

                // Missing defaults are written into ConnectionStringSegments itself, so reading
                // Value changes the object, and later reads find the defaults already present.
                foreach (var newKey in updateddictionary)
                {
                    ConnectionStringSegments[newKey.ToLower()] = DefaultConnectionStringSegments[newKey];
                }

                return ConnectionStringFactory.DictionaryToConnectString(ConnectionStringSegments);
            }
        }

        public string DBServerName
        {
            get { return SegmentValue(SegmentKey.DBServerName); }
            set { SegmentSet(SegmentKey.DBServerName, value); }
        }

        public string DatabaseName
        {
            get { return SegmentValue(SegmentKey.DatabaseName); }
            set { SegmentSet(SegmentKey.DatabaseName, value); }
        }

        private string SegmentValue(SegmentKey key)
        {
            // Returns null when the platform has no key for the slot, as Oracle has none for the
            // database, or when the segment is absent.
            if (!SegmentKeys.ContainsKey(key) || !ConnectionStringSegments.ContainsKey(SegmentKeys[key].ToLower()))
            {
                return null;
            }

            // Returns the text after the first '='. For example, "Initial Catalog=Sales" gives
            // "Sales", and a value that contains '=' keeps every later one.
            return ConnectionStringSegments[SegmentKeys[key].ToLower()].Substring(ConnectionStringSegments[SegmentKeys[key].ToLower()].IndexOf('=') + 1); 
        }

        private Common.ServiceConfig.IServiceConfigData ServiceConfig
        {
            set
            {
                // The server is always set, but the database only when the subclass defines a key
                // for it; SegmentSet would throw KeyNotFoundException for a missing key.
                SegmentSet(SegmentKey.DBServerName, value.DBServerName);

                if (SegmentKeys.ContainsKey(SegmentKey.DatabaseName))
                {
                    SegmentSet(SegmentKey.DatabaseName, value.DatabaseName);
                }   
            }
        }

        private void SegmentSet(SegmentKey segmentKey, string value)
        {
            // Writes the key in the subclass's spelling, for example "data source=srv". It
            // replaces any earlier segment under the same lower-cased key, whatever that segment's
            // case.
            ConnectionStringSegments[SegmentKeys[segmentKey].ToLower()] = string.Format("{0}={1}", SegmentKeys[segmentKey], value);
        }
    }
}
