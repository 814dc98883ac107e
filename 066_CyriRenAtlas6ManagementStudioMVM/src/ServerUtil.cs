/*
 * Turns a server name that stands for the local host into the actual machine name, and returns any
 * other name unchanged.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.ManagementStudio.MVM
{
    public static class ServerUtil
    {
        private static readonly IList<string> LocalHostNames = new List<string> { "localhost", "127.0.0.1" };

        public static string LocalhostToMachinename (string serverName)
        {
            string toReturn = serverName;
            if (String.IsNullOrEmpty (serverName) || LocalHostNames.Contains(serverName.Trim().ToLower()))
            {
                toReturn = Environment.MachineName;
            }
            return toReturn;
        }
    }
}
