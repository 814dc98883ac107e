/*
 * Returns an extended data type node's Relations child, or its Table References child when
 * Relations has no children; in that case the empty Relations object is disposed before being
 * replaced.
 */
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    public class Ax2012RelationsPolicy:AxRelationsPolicy
     {
         public override AxaptaObject ExtractRelations(AxaptaObject aotEdt)
         {
             AxaptaObject aotEdtRelations = (AxaptaObject)aotEdt.Call("AOTfindChild", "Relations");
             if (((int)aotEdtRelations.Call("AOTChildNodeCount")) == 0)
             {
                 aotEdtRelations.Dispose();
                 aotEdtRelations = (AxaptaObject)aotEdt.Call("AOTfindChild", "Table References");
             }
             return aotEdtRelations;
         }
     }
}
