/*
 * Holds client query rules and, in list order, runs each rule whose IsApplyRule accepts the query.
 */
using System.Linq;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.ManagementServiceLibrary;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.ClientServiceLibrary
{
    public class ClientQueryRulesCollection : List<IClientQueryRule>
    {
        /// <summary>
        /// Every applied rule gets the same name list, which starts empty on each call. The result
        /// is always true, even when no rule applies.
        /// </summary>
        public bool ApplyRules(MasterQuery query)
        {
            List<string> appliedRuleNames = new List<string>();

            foreach (IClientQueryRule rule in this.Where(rule => rule.IsApplyRule(query)))
            {
                rule.ApplyRule(query, appliedRuleNames);
            }

            return true;

        }
    }
}
