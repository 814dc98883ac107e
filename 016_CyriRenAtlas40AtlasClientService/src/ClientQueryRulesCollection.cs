/*
 * Applies, in list order, every rule in the list that accepts the given query.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary
{
    public class ClientQueryRulesCollection : List<IClientQueryRule>
    {
        public bool ApplyRules(Query query)
        {
            // All applied rules share one list, so paths an earlier rule adds are seen by the
            // rules after it.
            var ignorePaths = new List<string>();
            // Where runs as the loop goes, so each IsApplyRule check sees the changes made by the
            // rules before it.
            foreach (var rule in this.Where(rule => rule.IsApplyRule(query)))
            {
                rule.ApplyRule(query, ignorePaths);

            }
            // Returns true whether or not any rule was applied.
            return true;
        }
    }
}
