/*
 * Rule contract over a Query: a check for whether the rule applies, and an apply step returning
 * bool.
 */
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasServerServiceLibrary
{
    public interface IServerQueryRule
    {
        bool IsApplyRule(Query query);
        bool ApplyRule(Query query);
    }
}
