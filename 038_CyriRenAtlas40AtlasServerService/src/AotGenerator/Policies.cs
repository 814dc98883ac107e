/*
 * Two policies pick the AOT child node holding an extended data type's relations through the
 * Business Connector: one returns "Relations" directly, the other falls back to "Table References"
 * when "Relations" has no children.
 */
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    public class Ax2012RelagionsPolicy : AxRelationsPolicy
    {
        public override AxaptaObject ExtractRelations(AxaptaObject aotEdt)
        {
            var relations = (AxaptaObject)aotEdt.Call("AOTfindChild", "Relations");
            if ((int)relations.Call("AOTChildNodeCount") == 0)
            {
                // The empty node is released before the variable is reassigned, so only the
                // returned node stays open.
                relations.Dispose();
                relations = (AxaptaObject)aotEdt.Call("AOTfindChild", "Table References");
            }
            return relations;
        }
    }
    public class Ax2009RelagionsPolicy : AxRelationsPolicy
    {
        public override AxaptaObject ExtractRelations(AxaptaObject aotEdt)
        {
            return (AxaptaObject)aotEdt.Call("AOTfindChild", "Relations");
        }
    }
    
}
