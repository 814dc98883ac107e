/*
 * Uses an extended data type node's Relations child as its relations source, with no fallback to
 * another child node.
 */
namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    using Microsoft.Dynamics.BusinessConnectorNet;

    public class Ax2009RelationsPolicy:AxRelationsPolicy
    {
        public override AxaptaObject ExtractRelations(AxaptaObject aotEdt)
        {
            return (AxaptaObject)aotEdt.Call("AOTfindChild", "Relations");
        }
    }
}
