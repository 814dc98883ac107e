using Microsoft.Dynamics.BusinessConnectorNet;
namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Abstract class for realtions policy
    /// </summary>   
    public abstract class AxRelationsPolicy
    {
        /// <summary>
        /// Returns the node holding an EDT's relations. The caller owns it and must dispose it.
        /// </summary>
        public abstract AxaptaObject ExtractRelations(AxaptaObject aotEdt);
    }
}
