/*
 * Keeps a process-wide, two-level cache of Aot objects, keyed first by connection name and then by
 * data source name, and fetches a missing entry from the client proxy the first time it is asked
 * for.
 */
namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    using System.Collections.Generic;

    using CyriRen.Atlas40.AtlasClientServiceAppShared;
    using CyriRen.Atlas40.AtlasCommon.AxType;

    public static class AOTCache
    {
        private static Dictionary<string, Dictionary<string, Aot>> _aot = new Dictionary<string, Dictionary<string, Aot>>();

        private static Dictionary<string, Dictionary<string, Aot>> AOT
        {
            get { return _aot; }
        }

        public static Aot GetAot(ClientServiceResilientProxy client, string connectionName, string dataSourceName)
        {
            if (!AOT.ContainsKey(connectionName))
            {
                AOT[connectionName] = new Dictionary<string, Aot>();
            }

            Aot aot;
            // A lookup that throws or returns null is not stored, so the next call with the same
            // names asks the client again, and callers must handle a null result.
            if (!AOT[connectionName].TryGetValue(dataSourceName, out aot))
            {
                try
                {
                    aot = client.AotByName(connectionName, dataSourceName);
                }
                catch 
                {
                    aot = null;
                }
                if (aot != null)
                {
                    AOT[connectionName].Add(dataSourceName, aot);   
                }
             }

            return aot;
        }
    }
}
