/*
 * Image bytes with an integer Width and Height.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class Image
    {
        [DataMember]
        public byte[] ImageData { get; set; }
        [DataMember]
        public int Width { get; set; }
        [DataMember]
        public int Height { get; set; }

        /// <summary>
        /// The only constructor, so code must supply all three values; the data contract serializer
        /// does not need a parameterless one. The array reference is stored as given, not copied.
        /// </summary>
        public Image(byte[] imageData, int width, int height)
        {
            ImageData = imageData;
            Width = width;
            Height = height;
        }
    }
}
