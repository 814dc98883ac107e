/*
 * Oracle connection-string builder with only a server key, "Data Source". DatabaseName reads as
 * null, and its setter throws KeyNotFoundException because the map has no database entry.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.ConnectionString
{
    public class ConnectionStringOracle : ConnectionStringBase
    {
        static readonly Dictionary<SegmentKey, string> segmentKeys = new Dictionary<SegmentKey, string>
        {
            {SegmentKey.DBServerName, "Data Source"}
        };

        public ConnectionStringOracle(string currentValue, ServiceConfig.IServiceConfigData config = null) : base(currentValue, config) { }

        protected override Dictionary<SegmentKey, string> SegmentKeys { get { return segmentKeys; } }
    }
}
