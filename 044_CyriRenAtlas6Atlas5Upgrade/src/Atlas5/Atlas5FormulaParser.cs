/*
 * Finds Atlas worksheet-function calls inside a formula string and turns each one into a query.
 * MatchFormulas scans the text with a case-insensitive regex, then walks the characters from each
 * hit to find the call's parentheses and top-level commas. It produces one AtlasFormulaMatch per
 * call and groups them in a FormulaMatch. Parse takes one AtlasFormulaMatch, picks the
 * QueryBuilder method by the function name after the last dot, and maps the arguments onto that
 * method's parameters by position. Parse also overwrites static callbacks on QueryBuilderPart,
 * which changes state seen by any later query building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas6.Atlas5Upgrade.Atlas5
{
    public class Atlas5FormulaParser
    {
        private const string AtlasFunctionNamesPattern = "AtlasBalance|AtlasTable|AtlasLookup|AtlasTopN|AtlasCache";
        /// <summary>
        /// Accepts a bare function name, or one prefixed by "_xll." and/or
        /// "AtlasFormulas.AtlasFunctions.", in any letter case. Only the start of the match is used
        /// later. XllName runs from the match start to the first opening parenthesis, so a suffix
        /// such as "IM" stays in the name even when a shorter alternative matched.
        /// </summary>
        private static readonly Regex Atlas5FunctionRegex = new Regex(
            $@"(_xll\.)?(AtlasFormulas\.AtlasFunctions\.)?({AtlasFunctionNamesPattern})|(_xll\.)?AtlasBalanceIM|{AtlasFunctionNamesPattern}", 
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static List<string> connections;
        public FormulaMatch MatchFormulas(string str)
        {
            // Search position for the next regex hit. It is set to one past the previous call's
            // closing parenthesis, so function names nested inside an already matched call's
            // arguments are not returned as separate matches.
            int functionIndex = 0;
            int i = 0;
            var matches = new List<AtlasFormulaMatch>();
            while (i < str.Length)
            {
                var match = Atlas5FunctionRegex.Match(str, functionIndex);
                int n = match.Success ? match.Index : -1;
                if (n < 0)
                {
                    break;
                }

                int startIdx = n;
                i = n;
                int depth = 0;
                int arrayDepth = 0;
                bool closed = false;

                bool insideQuote = false;
                int argStartIdx = -1, argEndIdx = -1;
                List<int> semiColons = new List<int>();
                // Scans from the function name's first character. The first '(' seen at depth 0
                // marks where the arguments start. The loop stops right after the ')' that brings
                // depth back to 0, leaving i one past that ')'.
                for (; i >= 0 && i < str.Length && !closed; i++)
                {
                    char c = str[i];
                    switch (c)
                    {
                        // Square brackets are counted whether or not they sit inside quotes. While
                        // arrayDepth is nonzero, no comma is treated as an argument separator.
                        case '[':
                            arrayDepth++;
                            break;
                        case ']':
                            arrayDepth--;
                            break;

                        // A '(' inside quotes still sets argStartIdx when depth is 0, but it does
                        // not change depth.
                        case '(':
                            if (depth == 0)
                            {
                                argStartIdx = i;
                            }
                            if (!insideQuote)
                                depth++;
                            break;
                        // Only an unquoted ')' lowers depth, and reaching 0 ends the call and
                        // records its position.
                        case ')':
                            if (!insideQuote)
                            {
                                depth--;
                                if (depth == 0)
                                {
                                    argEndIdx = i;
                                    closed = true;
                                }

                            }
                            break;
                        case '"':
                            insideQuote = !insideQuote;
                            break;
                        // Only commas directly inside the call's own parentheses, outside quotes
                        // and outside brackets, split arguments. Example: in AtlasTable("a,b",
                        // F(1,2), [x,y]) only the comma after "a,b" and the one after F(1,2)
                        // count, giving three arguments.
                        case ',':
                            if (depth == 1 && !insideQuote && arrayDepth == 0)
                            {
                                semiColons.Add(i);
                            }
                            break;
                    }
                
                }
                int endIdx = i;
                functionIndex = endIdx;

                // Reached when the text ends before the parentheses balance, including when no '('
                // follows the function name at all.
                if (argEndIdx < 0)
                {
                    throw new Exception("Did not close bracket");
                }

                // extract individual function arguments
                int argIdx = argStartIdx;
                List<string> args = new List<string>();
                for (int j = 0; j < semiColons.Count; j++)
                {
                    // Each argument is the text between the previous separator (or the opening
                    // parenthesis) and the next separator, trimmed.
                    string s = str.Substring(argIdx + 1, semiColons[j] - argIdx - 1);
                    args.Add(s.Trim());
                    argIdx = semiColons[j];
                }
                // The last argument runs up to the closing parenthesis. A call with no separating
                // commas therefore yields exactly one argument, which is empty for "()".
                args.Add(str.Substring(argIdx + 1, argEndIdx - argIdx - 1).Trim());
                string xllName = str.Substring(startIdx, argStartIdx - startIdx);
                var atlasFormula = new AtlasFormulaMatch
                {
                    XllName = xllName,
                    StartIndex = startIdx,
                    EndIndex = endIdx,
                    Text = str.Substring(n, endIdx - n)
                };
                foreach (var arg in args)
                {
                    var convertedStr = arg;
                    // A quoted argument loses its first and last characters, so "Conn" becomes
                    // Conn. Anything else, including an empty argument, gets a leading "=": A1
                    // becomes =A1, and an empty argument becomes =.
                    if (arg.StartsWith("\""))
                    {
                        convertedStr = arg.Substring(1, arg.Length - 2);
                    }
                    else
                    {
                        convertedStr = "=" + arg;
                    }

                    atlasFormula.Arguments.Add(convertedStr);
                }
                matches.Add(atlasFormula);
            }
            // Returns null, not an empty FormulaMatch, when the text holds no matched call.
            if (matches.Any())
            {
                return new FormulaMatch(str, matches);
            }
            return null;
        }

        /// <summary>
        /// Returns null for "atlaslabel" and for any name not listed. Throws
        /// ArgumentOutOfRangeException when a call has fewer arguments than the fixed positions its
        /// case reads.
        /// </summary>
        public Query Parse(AtlasFormulaMatch form)
        {
            // These assignments are static. They replace QueryBuilderPart's parameter resolver,
            // which here just casts the parameter name to string, and both output-field callbacks
            // for every later use, not only for this call.
            QueryBuilderPart.ExcelCoreResolveParameters = (pName, obj) => (string)pName;
            QueryBuilderPart.CreateOutput =
                CreateOutputField;
            QueryBuilderPart.CreateTableOutputFieldCallback = CreateOutputField;
            Query query = null;

            // Takes the text after the last dot, so "_xll.AtlasFormulas.AtlasFunctions.AtlasTable"
            // and "AtlasTable" both select the "atlastable" case. With no dot, LastIndexOf gives
            // -1 and the whole name is used.
            int x = form.XllName.LastIndexOf('.');
            string func = form.XllName.Substring(x + 1);
            var argList = form.Arguments;     
                    
            switch (func.ToLower())
            {
                case "atlasbalanceim":
                case "atlasbalance":
                    {
                        // Balance layout: positions 0-4 are fixed, 5-9 are snapshots (fewer if the
                        // call is shorter), 10 is filter fields, and 11 onward are filter
                        // criteria. The Excel application is passed as null.
                        string filterFields = argList.Count > 10 ? argList[10] : "";
                        List<string> filterCriteria = argList.Count > 11 ? argList.Skip(11).ToList() : new List<string>();

                        query = QueryBuilder.BalanceQuery(argList[0], argList[1], argList[2], argList[3], argList[4],
                            argList.Skip(5).Take(5).ToList(), filterFields, filterCriteria, null);
                        break;
                    }
                case "atlascache":
                    {
                        string filterFields = argList.Count > 5 ? argList[5] : "";
                        List<string> filterCriteria = argList.Count > 6 ? argList.Skip(6).ToList() : new List<string>();

                        query = QueryBuilder.CacheFormulaQuery(argList[0], argList[1], argList[2], argList[3], argList[4],
                            filterFields, filterCriteria, null);
                        break;
                    }
                case "atlastopn":
                    {
                        string filterFields = argList.Count > 6 ? argList[6] : "";
                        List<string> filterCriteria = argList.Count > 7 ? argList.Skip(7).ToList() : new List<string>();

                        query = QueryBuilder.CacheTopNFormulaQuery(argList[0], argList[1], argList[2], argList[3],
                            argList[4], argList[5],
                            filterFields, filterCriteria, null);
                        break;
                    }
                case "atlastable":
                    {
                        string filterFields = argList.Count > 10 ? argList[10] : "";
                        List<string> filterCriteria = argList.Count > 11 ? argList.Skip(11).ToList() : new List<string>();

                        query = QueryBuilder.TableQuery(argList[0], argList[1], argList[2], argList[3], argList[4],
                            argList.Skip(5).Take(5).ToList(), filterFields, filterCriteria, null);
                        break;
                    }
                case "atlaslookup":
                    {
                        // Lookup layout: positions 0-7 are fixed, 8 is the record limit, 9 the
                        // default drill-down, 10-14 snapshots, 16 filter fields, and 17 onward
                        // criteria. Position 15 is not read.
                        string filterFields = argList.Count > 16 ? argList[16] : "";
                        List<string> filterCriteria = argList.Count > 17 ? argList.Skip(17).ToList() : new List<string>();
                        int recordLimit;
                        // Only a quoted number parses. "100" arrives as 100, but an unquoted 100
                        // arrives as =100 and, like any non-integer, gives a limit of 0.
                        if (!Int32.TryParse(argList[8], out recordLimit))
                            recordLimit = 0;
                        query = QueryBuilder.LookupQuery(argList[0], argList[1], argList[2], argList[3], argList[4],
                            argList[5], argList[6], argList[7], recordLimit, argList[9],
                            argList.Skip(10).Take(5).ToList(), filterFields, filterCriteria, null);
                        break;
                    }
                case "atlaslabel":
                {
                        break;
                    }
            }

            return query;
        }

        /// <summary>
        /// Supplies every output field as a STRING field, using fieldName for both name arguments
        /// and ignoring the query text.
        /// </summary>
        private FieldOutputField CreateOutputField(string query, DataSource dataSource, string fieldName)
        {
            return new FieldOutputField(null, fieldName, fieldName, dataSource, "STRING");
        }
    }

    /// <summary>
    /// Holds the scanned formula text and its matched calls, in the order they appear.
    /// </summary>
    public class FormulaMatch
    {
        readonly List<AtlasFormulaMatch> _formulas = new List<AtlasFormulaMatch>();

        public FormulaMatch(string text, IEnumerable<AtlasFormulaMatch> matches)
        {
            Text = text;
            Formulas.AddRange(matches);
        }

        public List<AtlasFormulaMatch> Formulas { get { return _formulas; } }

        public string Text { get; set; }
    }
    /// <summary>
    /// One matched call. StartIndex is the first character of the function name and EndIndex is one
    /// past the closing parenthesis, so Text is the substring between them.
    /// </summary>
    public class AtlasFormulaMatch
    {
        readonly List<string> _arguments = new List<string>();

        public string Text { get; set; }

        public int StartIndex { get; set; }

        public string XllName { get; set; }

        public int EndIndex { get; set; }

        public List<string> Arguments { get { return _arguments; } }

        /// <summary>
        /// Lists the name, span, text and each argument numbered from 1, each on its own line.
        /// </summary>
        public override string ToString()
        {
            return $"({XllName}) {StartIndex}:{EndIndex}\r\n{Text}\r\n{string.Join("\r\n", Arguments.Select((a, i) => $"  {i + 1}: {a}"))}";
        }
    }
}
