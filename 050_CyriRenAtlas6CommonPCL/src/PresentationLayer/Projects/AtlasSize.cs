/*
 * Serializable width and height held as doubles, with a value comparison.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class AtlasSize
    {
        public AtlasSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The parameterless constructor leaves both dimensions at 0.
        /// </summary>
        public AtlasSize()
        {
        }

        [DataMember]
        public double Width { get; set; }

        [DataMember]
        public double Height { get; set; }

        /// <summary>
        /// Compares by value and returns false for null. double.Equals treats NaN as equal to NaN,
        /// so a size of (NaN, 2) matches (NaN, 2), where == would not.
        /// </summary>
        public bool IsEqual(AtlasSize other)
        {
            return other != null && Width.Equals(other.Width) && Height.Equals(other.Height);
        }
    }
}
