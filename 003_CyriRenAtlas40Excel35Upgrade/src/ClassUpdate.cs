/*
 * Rewrites spreadsheet formula text from the older AxaptaBalance and AxaptaTable calls into
 * AtlasBalance and AtlasTable calls that carry "V40" as their first argument. Each method matches
 * the formula with regular expressions and rebuilds the call from the captured groups. The table
 * name gets a "Table." prefix, and six empty string arguments are inserted before any filters. The
 * two methods share no state, and Main only runs the balance upgrade on a sample formula.
 */
using System;
using System.Text.RegularExpressions;


namespace CyriRen.Atlas40.Excel35Upgrade
{
    public static class ClassUpdate
    {
        static void Main()
        {
            string currlink = @"=AxaptaBalance(""V35"",AXLreference,""Atlasxl_TutorialCustTrans"",""AmountMST,0"","",,0"",""somefield1,somefield2"",somefilter1,somefilter2)";
            ClassUpdate.stringUpgradeBalance(currlink);
        }
        public static string stringUpgradeBalance(string formula)
        {
            string strRe = "";
            // The postjunk lookahead stops before any later AxaptaBalance, so each call in one
            // formula yields its own match. The lazy prejunk keeps text before the call, but a
            // sheet prefix captured as ref is not written back. The breakout argument is matched
            // but dropped from the result.
            Regex reg = new Regex(@"(?<prejunk>[^']*?)((?<ref>('[^']*'|[\w.]*)!))?AxaptaBalance\(""(?<Version>[^""]*)"",(?<company>[^,]*),""(?<datasource>[^""]*)"",""(?<output>[^,]*,)(?<inversion>[^""]*)"",((?<breakout>""[^""]*""))?,""((?<filterfields>[^""]*)"",(?<filtervalues>[^\)]*))?\)(?<postjunk>(?:(?!AxaptaBalance)[^'])*$)?");
            MatchCollection matches = reg.Matches(formula);
            foreach (Match matchGroups in matches)
            {
                string strGr = "";
                string tableGr = @"Table." + matchGroups.Groups["datasource"].Value;
                string outputGr = matchGroups.Groups["output"].Value;
                // Only for these two ledger tables are the plain amount outputs replaced by the
                // sum of credit and debit.
                if (tableGr == "Table.LedgerBalancesTrans" || tableGr == "Table.LedgerBalancesDimTrans")
                {
                    if (outputGr == "AmountMST,"  || outputGr == "Amount,")
                    {
                        outputGr = "CreditMST+DebitMST,";
                    }
                }
                outputGr = outputGr.Replace(',','|');
                string inversionGr = matchGroups.Groups["inversion"].Value;
                // The inversion flag is normalised: "1" or "-1" gives "1", and any other value,
                // including empty, gives "0".
                if (inversionGr == "1" || inversionGr == "-1")
                {
                    inversionGr = "1";
                }
                else
                {
                    inversionGr = "0";
                }
                // For the sample in Main, output "AmountMST," with inversion "0" becomes
                // "Sum|AmountMST|0".
                outputGr = String.Format(@"""Sum|{0}{1}""", outputGr, inversionGr);
                String strFill="\"\",\"\",\"\",\"\",\"\",\"\"";
                if (!matchGroups.Groups["filterfields"].Value.Length.Equals(0))
                {
                    string filterfieldsGr = matchGroups.Groups["filterfields"].Value;
                    filterfieldsGr = filterfieldsGr.Replace(',', '|');
                    // The sample yields
                    // =AtlasBalance("V40",AXLreference,"Table.Atlasxl_TutorialCustTrans","Sum|AmountMST|0","","","","","","","somefield1|somefield2",somefilter1,somefilter2).
                    strGr = matchGroups.Groups["prejunk"].Value + "AtlasBalance(\"V40\"," + matchGroups.Groups["company"].Value + ",\"" + tableGr + "\"," + outputGr + "," + strFill + ",\"" + filterfieldsGr + "\"," + matchGroups.Groups["filtervalues"] + ")" + matchGroups.Groups["postjunk"].Value;
                }
                if (matchGroups.Groups["filterfields"].Value == "")
                {
                    strGr = matchGroups.Groups["prejunk"].Value + "AtlasBalance(\"V40\"," + matchGroups.Groups["company"].Value + ",\"" + tableGr + "\"," + outputGr + "," + strFill + ")" + matchGroups.Groups["postjunk"].Value; ;
                }
                // The rewritten calls are joined in match order, so a formula with no match
                // returns an empty string.
                strRe = strRe + strGr;
            }
            return strRe;
        }
        public static string stringUpgradeTable(string formula)
        {
            String upgradedStr = formula;
            bool bFilter = true;
            // Four patterns are tried in turn: sheet reference with filters, then sheet reference
            // without filters, then no reference without filters, then no reference with filters.
            // bFilter records which filter form matched.
            Regex tableFormulaRegex = new Regex(@"=(?<ref>[^!]*!)AxaptaTable\(""(?<Version>[^""]*)"",(?<company>[^,]*),""(?<datasource>[^""]*)"",""(?<output>[^""]*)"",(?<filterfields>""[^""]*""),(?<filtervalues>[^\)]*)\)");
            Match matchGroups = tableFormulaRegex.Match(formula);
            if (!matchGroups.Success)
            {
                bFilter = false;
                tableFormulaRegex = new Regex(@"=(?<ref>[^!]*!)AxaptaTable\(""(?<Version>[^""]*)"",(?<company>[^,]*),""(?<datasource>[^""]*)"",""(?<output>[^""]*)""\)");
                matchGroups = tableFormulaRegex.Match(formula);


            }
            if (!matchGroups.Success)
            {
                tableFormulaRegex = new Regex(@"=AxaptaTable\(""(?<Version>[^""]*)"",(?<company>[^,]*),""(?<datasource>[^""]*)"",""(?<output>[^""]*)""\)");
                matchGroups = tableFormulaRegex.Match(formula);


            }
            if (!matchGroups.Success)
            {
                bFilter = true;
                tableFormulaRegex = new Regex(@"=AxaptaTable\(""(?<Version>[^""]*)"",(?<company>[^,]*),""(?<datasource>[^""]*)"",""(?<output>[^""]*)"",(?<filterfields>""[^""]*""),(?<filtervalues>[^\)]*)\)");
                matchGroups = tableFormulaRegex.Match(formula);


            }
            // If no pattern matches, the formula is returned unchanged. The sheet reference is
            // never copied into the result.
            if (matchGroups.Success)
            {
                string tableGr = @"Table." + matchGroups.Groups["datasource"].Value;
                string outputGr = matchGroups.Groups["output"].Value;
                outputGr = @"%" + outputGr;
                outputGr = "\"" + outputGr + "\"";
                String strFill = "\"\",\"\",\"\",\"\",\"\",\"\"";
                if (bFilter)
                {
                    // Here the filter-fields group still holds its surrounding quotes, so they
                    // pass straight into the new call.
                    string filterfieldsGr = matchGroups.Groups["filterfields"].Value;
                    filterfieldsGr = filterfieldsGr.Replace(',','|');
                    upgradedStr = "=AtlasTable(\"V40\"," + matchGroups.Groups["company"].Value + ",\"" + tableGr + "\"," + outputGr + "," + strFill + "," + filterfieldsGr + "," + matchGroups.Groups["filtervalues"] + ")";
                }
                if (!bFilter)
                {
                    upgradedStr = "=AtlasTable(\"V40\"," + matchGroups.Groups["company"].Value + ",\"" + tableGr + "\"," + outputGr +  "," + strFill + ")";
                }
                
            }
            return upgradedStr;
        }
    }
}
