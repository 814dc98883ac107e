/*
 * Holds an old-format query object alongside a ClientQuery; the constructor sets both, and both
 * stay settable afterwards.
 */
using Type5 = CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures
{
    public class SnapshotQuery
    {
        public Type5.QueryImpl Query5 { get; set; }
        public ClientQuery Query6 { get; set; }

        public SnapshotQuery(Type5.QueryImpl query5, ClientQuery query6)
        {
            Query5 = query5;
            Query6 = query6;
        }
    }
}
