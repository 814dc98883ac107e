/*
 * MySQL connection-string builder that maps the server and database slots to "Server" and
 * "Database". It has no default segments, so Value returns only what was parsed or set.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.ConnectionString
{
    public class ConnectionStringMySql : ConnectionStringBase
    {
        static readonly Dictionary<SegmentKey, string> segmentKeys = new Dictionary<SegmentKey, string>
        {
            {SegmentKey.DBServerName, "Server"},
            {SegmentKey.DatabaseName, "Database"}
        };

        public ConnectionStringMySql(string currentValue, ServiceConfig.IServiceConfigData config = null) : base(currentValue, config) { }

        protected override Dictionary<SegmentKey, string> SegmentKeys { get { return segmentKeys; } }
    }
}
