/*
 * Describes an inherited type by numeric id, name and optional label, all serialized as a data
 * contract; ToString joins the name with the label's text.
 */
#region Using

using System.Runtime.Serialization;

#endregion

namespace CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    public class InheritedType
    {
        public override string ToString()
        {
            // A null Label gives an empty text after the colon rather than an exception.
            return string.Format("{0}: {1}", Name, Label == null ? null : Label.LabelValue);
        }

        #region Properties

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Label Label { get; set; }

        #endregion
    }
}
