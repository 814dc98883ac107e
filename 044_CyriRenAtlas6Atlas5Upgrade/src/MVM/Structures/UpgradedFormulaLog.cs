/*
 * Extends a query log with the cell, old formula and new formula of one upgraded formula.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures
{
    [DataContract(Namespace = "")]
    public class UpgradedFormulaLog : UpgradedQueryLog
    {
        [DataMember]
        public string Cell { get; set; }

        [DataMember]
        public string Formula5 { get; set; }

        [DataMember]
        public string Formula6 { get; set; }

        public override string ToString()
        {
            // Cell leads, as in "A1: Name (Type)"; each empty formula or error line is left out,
            // and the base Notes are not printed.
            return string.Format("{5}: {0} ({1}){2}{3}{4}", Name, Type, string.IsNullOrEmpty(Formula5) ? "" : "\r\nFormula 5: " + Formula5, string.IsNullOrEmpty(Formula6) ? "" : "\r\nFormula 6: " + Formula6, string.IsNullOrEmpty(Error) ? "" : "\r\nError: " + Error, Cell);
        }
    }
}
