/*
 * SQL Server connection-string builder. The server and database slots map to "data source" and
 * "initial catalog". Value adds the three default segments, for integrated security, persist
 * security info and packet size, when they are missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace CyriRen.Atlas6.Common.ConnectionString
{
    public class ConnectionStringMsSql : ConnectionStringBase
    {
        static readonly Dictionary<SegmentKey, string> segmentKeys = new Dictionary<SegmentKey, string>
        {
            {SegmentKey.DBServerName, "data source"},
            {SegmentKey.DatabaseName, "initial catalog"}
        };
        readonly string[] defaultConnectionStringSegments = new string[] {"integrated security=SSPI", "persist security info=False", "packet size=4096"};

        public ConnectionStringMsSql(string currentValue, ServiceConfig.IServiceConfigData config = null) : base(currentValue, config)
        {
            // Defaults are keyed by the name before '='. The base constructor has already run, so
            // these defaults appear in ConnectionStringSegments only once Value is read.
            DefaultConnectionStringSegments = defaultConnectionStringSegments.ToDictionary(s => s.Substring(0, s.IndexOf('=')), s => s);
        }

        protected override Dictionary<SegmentKey, string> SegmentKeys { get { return segmentKeys; } }
    }
}
