/*
 * A named parameter whose value is typed as object, so it can hold any value.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class DocumentParameter
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// For example, Name Region with Value 5 gives Region = '5', and a null Value prints as
        /// empty quotes.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} = '{1}'", Name, Value);
        }
    }
}
