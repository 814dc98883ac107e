using System;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AIExcel
{
    /// <summary>
    /// Split formula into parts based on the parentheses.
    /// Find the closing bracket matching the opening one
    /// and split the arguments into strings
    /// </summary>
    public static class ExcelFormulaQueryBuilder
    {

        /// <summary>
        /// Removed from formulas before parsing, so a name carrying this suffix maps to the same
        /// query type as one without it.
        /// </summary>
        public const string STR_XLL_SUFFIX = "IM";



        /// <summary>
        /// Provided the formula and the type of Atlas query
        /// this method can split the formula in its individual objects
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="queryType"></param>
        /// <returns></returns>
        public static string[] FormulaSplit(string formula, QueryType queryType)
        {
            // Only the suffix on the function name is removed; argument text is left as entered.
            formula = formula.Replace(string.Format("=Atlas{0}{1}(", queryType, STR_XLL_SUFFIX), string.Format("=Atlas{0}(", queryType));
            // Depth starts at 1 because the opening bracket of the call has already been removed
            // with the prefix.
            string queryFormula = formula.Replace(string.Format("=Atlas{0}(", queryType), string.Empty);
            int depth = 1;
            int idx = -1;
            for (int i = 0; i < queryFormula.Length; ++i)
            {
                if (queryFormula[i] == '(') ++depth;
                if (queryFormula[i] == ')') --depth;
                // idx marks the bracket that closes the call; anything after it is not passed on
                // for parsing.
                if (depth == 0) { idx = i; break; }
            }
            // An unclosed call leaves depth above zero. A closing bracket before any opening one
            // never reaches this check.
            if (depth != 0) 
                throw new Exception("Invalid Atlas formula. Make sure formula brackets are correctly matched");

            string matchingFormula = queryFormula.Substring(0, idx);
            return FormulaParse(matchingFormula);
        }


        /// <summary>
        /// Break up a formula into it constituent parts by splitting on commas
        /// Returns the parts as trimmed strings
        /// </summary>
        /// <param name="formula"></param>
        /// <returns></returns>
        private static string[] FormulaParse(string formula)
        {
            List<string> result = new List<string>();
            char[] chars = formula.ToCharArray();

            List<int> splitPoints = new List<int>();
            bool insideString = false;
            int startIdx = -1;
            int nestedBrackets = 0; 
            bool escaped = false;

            for (int i = 0; i < chars.Length; i++)
            {
                if (escaped)
                {
                    escaped = false;
                    continue;
                }

                // Commas split arguments only outside double quotes and outside square brackets.
                switch (chars[i])
                {
                    case '\'':
                        // Inside square brackets a single quote makes the next character be
                        // skipped.
                        if (nestedBrackets > 0)
                            escaped = true;
                        break;
                    case '"':
                        insideString = !insideString;
                        break;
                    case ',':
                        if (!insideString && nestedBrackets == 0)
                            splitPoints.Add(i);
                        break;
                    case '[':
                        nestedBrackets++;
                        break;
                    case ']':
                        nestedBrackets--;
                        break;
                }
            }

            // startIdx begins at -1 so the first argument starts at index 0.
            for (int i = 0; i < splitPoints.Count; ++i)
            {
                result.Add(FormatParameter(formula.Substring(startIdx + 1,
                    splitPoints[i] - startIdx - 1).Trim()));
                startIdx = splitPoints[i];
            }
            // The last argument runs to the end, so an empty input still gives one argument.
            result.Add(FormatParameter(formula.Substring(startIdx + 1,
                chars.Length - (startIdx + 1)).Trim()));

            return result.ToArray();
        }

        /// <summary>
        /// Format the parameter depending on whether it is a string, number, boolean
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private static string FormatParameter(string parameter)
        {
            // Quoted arguments lose their outer characters. Unquoted ones get a leading '=' so
            // they read as formulas, e.g. A1 becomes "=A1".
            if (parameter.StartsWith("\"")) return parameter.Substring(1, parameter.Length - 2).Trim();
            return string.Format("={0}", parameter).Trim();
        }


        /// <summary>
        /// Returns the QueryType for the formula provided
        /// </summary>
        /// <param name="formula"></param>
        /// <returns></returns>
        public static QueryType QueryTypeFromFormula(string formula)
        {
            QueryType queryType = QueryType.Invalid;
            try
            {
                // Character 0 is taken to be '=' and is skipped before looking for the "Atlas"
                // prefix.
                if (formula.Length > 0 && formula.Substring(1).StartsWith("Atlas"))
                {
                    string atlasFormula = QueryType.Invalid.ToString();
                    // This is the index of the last character of the function name. It is -1 when
                    // there is no bracket, and the name then stays "Invalid".
                    int firstBracketPosition = formula.IndexOf("(") - 1;
                    if (firstBracketPosition >= 0)
                    {
                        atlasFormula = formula.Substring(1, firstBracketPosition);
                        // A qualified name keeps only the text after its last dot.
                        if (!atlasFormula.IndexOf(".").Equals(-1))
                        {
                            atlasFormula = atlasFormula.Substring(atlasFormula.LastIndexOf(".") + 1);
                        }
                    }
                    string str = atlasFormula.Replace("Atlas", string.Empty);
                    str = str.Replace(STR_XLL_SUFFIX, string.Empty);
                    // Matching ignores case. A name with no matching member throws, and the
                    // handler logs it and returns Invalid.
                    queryType = (QueryType)Enum.Parse(typeof(QueryType), str, true);
                }

            }
            catch(Exception ex)
            {
                queryType = QueryType.Invalid;
                AtlasEventLog.Write(string.Format("Failed to get query type from formula: {0}", formula), ex);
            }
            return queryType;
        }
    }
}
