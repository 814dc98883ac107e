/*
 * Holds one captured cell for publishing: its address, formula text and value as text, each
 * serialized as a data-contract member.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.AddIn.Excel.Publish
{
    [DataContract(IsReference = false, Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class FormulaItem
    {
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string Formula { get; set; }

        [DataMember]
        public string Value2 { get; set; }
    }
}
