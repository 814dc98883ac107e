/*
 * Chooses which child of an extended data type's AOT node holds its relations. The 2012 policy
 * returns Relations, or Table References when Relations has no children; the 2009 policy returns
 * Relations directly.
 */
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{

    public abstract class AxRelationsPolicy
    {
        public abstract AxaptaObject ExtractRelations(AxaptaObject aotEdt);
    }


    public class Ax2012RelationsPolicy : AxRelationsPolicy
    {

        public override AxaptaObject ExtractRelations(AxaptaObject aotEdt)
        {
            AxaptaObject axElementRoot = (AxaptaObject)aotEdt.Call("AOTfindChild", "Relations");

            if ((int)axElementRoot.Call("AOTChildNodeCount") == 0)
            {
                // The empty Relations node is disposed before it is replaced, so the caller owns
                // only the node that is returned.
                axElementRoot.Dispose();
                axElementRoot = (AxaptaObject)aotEdt.Call("AOTfindChild", "Table References");
            }

            return axElementRoot;
        }
    }

    public class Ax2009RelationsPolicy : AxRelationsPolicy
    {
        public override AxaptaObject ExtractRelations(AxaptaObject aotEdt)
        {
            return (AxaptaObject)aotEdt.Call("AOTfindChild", "Relations");
        }
    }

}
