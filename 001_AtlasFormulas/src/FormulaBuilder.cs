/*
 * Builds Atlas worksheet formula text for each formula kind by choosing between two builders. When
 * isBackwardsMode is false, every method delegates to NewFormulaBuilder; when it is true, to
 * OldFormulaBuilder. The query is passed through unchanged and the chosen builder's text is
 * returned as is.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace AtlasFormulas
{
    public static class FormulaBuilder
    {
        /// <summary>
        /// Either builder puts the suffix right after the function name, so suffix "X" gives a
        /// formula beginning "=AtlasBalanceX(". Only the balance kind takes a suffix.
        /// </summary>
        public static string BuildBalanceFormula(Query query, bool isBackwardsMode, string suffix = "")
        {
            if (!isBackwardsMode)
            {
                return NewFormulaBuilder.BuildBalanceFormula(query, suffix);
            }
            return OldFormulaBuilder.BuildBalanceFormula(query, suffix);
        }

        public static string BuildTableFormula(Query query, bool isBackwardsMode)
        {
            if (!isBackwardsMode)
            {
                return NewFormulaBuilder.BuildTableFormula(query);
            }
            return OldFormulaBuilder.BuildTableFormula(query);
        }

        public static string BuildLookupFormula(Query query, bool isBackwardsMode)
        {
            if (!isBackwardsMode)
            {
                return NewFormulaBuilder.BuildLookupFormula(query);
            }
            return OldFormulaBuilder.BuildLookupFormula(query);
        }

        public static string BuildCacheFormula(Query query, bool isBackwardsMode)
        {
            if (!isBackwardsMode)
            {
                return NewFormulaBuilder.BuildCacheFormula(query);
            }
            return OldFormulaBuilder.BuildCacheFormula(query);
        }

        public static string BuildTopNFormula(Query query, bool isBackwardsMode)
        {
            if (!isBackwardsMode)
            {
                return NewFormulaBuilder.BuildTopNFormula(query);
            }
            return OldFormulaBuilder.BuildTopNFormula(query);
        }

        // 本来(4.0以降)はChart = Balanceなので、本メソッドはあまり使われない
        public static string BuildLabelFormula(Query query, bool isBackwardsMode)
        {
            // This uses the same switch as the other methods. Both builders take the function name
            // from QueryType.Balance here, not from a label kind.
            if (!isBackwardsMode)
            {
                return NewFormulaBuilder.BuildLabelFormula(query);
            }
            return OldFormulaBuilder.BuildLabelFormula(query);
        }

    }
}
