/*
 * A rule over a ServerQuery: one method tests applicability, the other applies it.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    using CyriRen.Atlas6.Common.PCL.Query;

    public interface IServerQueryRule
    {
        bool IsApplyRule(ServerQuery query);

        bool ApplyRule(ServerQuery query);
    }
}
