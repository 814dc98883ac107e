/*
 * Pairs a string label key with its text for data-contract serialization; InheritedType holds one
 * of these for its display text.
 */
#region Using

using System.Runtime.Serialization;

#endregion

namespace CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class Label
    {
        public override string ToString()
        {
            // A null field prints as empty text.
            return string.Format("{0}: {1}", LabelId, LabelValue);
        }

        #region Properties

        [DataMember]
        public string LabelId { get; set; }

        [DataMember]
        public string LabelValue { get; set; }

        #endregion
    }
}
