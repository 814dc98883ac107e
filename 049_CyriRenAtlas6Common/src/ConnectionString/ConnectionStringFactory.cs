/*
 * Chooses a connection-string implementation for a data platform and converts between
 * connection-string text and the segment dictionary that ConnectionStringBase keeps. Create first
 * looks at the platform's group and then, for the XOrg and DB groups, at the exact platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common.ConnectionString
{
    public class ConnectionStringFactory
    {
        /// <summary>
        /// Every MSDynamicsCRM platform gets the SQL Server format. Any group, or any XOrg or DB
        /// platform, not listed here yields null.
        /// </summary>
        public static IConnectionString Create(string currentValue, DataPlatform dbPlatform, ServiceConfig.IServiceConfigData config = null)
        {
            IConnectionString connectionString = null;

            // The XOrg and DB groups share the inner switch, so MsSql, MySql and Oracle each get
            // the same builder under either group.
            switch (DataPlatforms.DataPlatformGroup(dbPlatform))
            {
                case DataPlatformGroup.MSDynamicsCRM:
                    connectionString = new ConnectionStringMsSql(currentValue, config);
                    break;

                // XOrg and database platforms
                case DataPlatformGroup.XOrg:
                case DataPlatformGroup.DB:
                    switch (dbPlatform)
                    {
                        case DataPlatform.MsSql:
                            connectionString = new ConnectionStringMsSql(currentValue, config);
                            break;

                        case DataPlatform.MySql:
                            connectionString = new ConnectionStringMySql(currentValue, config);
                            break;

                        case DataPlatform.Oracle:
                            connectionString = new ConnectionStringOracle(currentValue, config);
                            break;
                    }
                    break;
            }

            return connectionString;
        }

        public static Dictionary<string, string> ConnectStringToDictionary(string connectionString)
        {
            // Splits on ';' and keeps only pieces whose '=' comes after the first character, which
            // drops empty pieces and pieces such as "=x". Each key is the lower-cased text before
            // '=', with no trimming. For example, "Server=a;;Database=b" gives the keys "server"
            // and "database". A key repeated in a different case, such as "Server" and "server",
            // makes ToDictionary throw ArgumentException.
            return connectionString.Split(';').Where(s => s.IndexOf('=') > 0).ToDictionary(s => s.Substring(0, s.IndexOf('=')).ToLower(), s => s);
        }

        public static string DictionaryToConnectString(Dictionary<string, string> connectionSettings)
        {
            // Joins the stored whole segments, so keys keep their original case.
            return string.Join(";", connectionSettings.Values);
        }
    }
}
