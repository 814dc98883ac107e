/*
 * Text content with a TextStyle and a border flag.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class TextContent : ContentBase
    {
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// The attribute sits on the private field, so the style is serialized under the field's
        /// name. The lazy getter below restores a TextStyle when deserialization leaves the field
        /// null.
        /// </summary>
        [DataMember]
        private TextStyle _style = new TextStyle();
        public TextStyle Style
        {
            get { return _style ?? (_style = new TextStyle()); }
            set { _style = value; }
        }

        [DataMember]
        public bool IsShowBorder { get; set; }

        /// <summary>
        /// Sets Text to the empty string rather than null, and keeps Style and the border flag.
        /// </summary>
        public override void ClearData()
        {
            Text = "";
        }
    }
}
