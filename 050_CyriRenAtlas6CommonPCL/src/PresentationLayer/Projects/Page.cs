/*
 * One page of a project: title, visibility, tab order, thumbnail flag, orientation, sizes and its
 * layout. The layout is declared abstract and is resolved to a Canvas or Dashboard through the
 * known types on LayoutBase.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class Page
    {
        /// <summary>
        /// Plain backing field for Orientation; the property adds no logic to it.
        /// </summary>
        private PageOrientation _orientation;

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public PageLayout PageLayout { get; set; }

        [DataMember]
        public LayoutBase Layout { get; set; }

        [DataMember]
        public bool IsVisible { get; set; }

        [DataMember]
        public int TabIndex { get; set; }

        [DataMember]
        public bool IsThumbnail { get; set; }

        /// <summary>
        /// AspectRatio and Size are both AtlasSize and may be null; AtlasSize.IsEqual compares two
        /// of them by value.
        /// </summary>
        [DataMember]
        public AtlasSize AspectRatio { get; set; }

        [DataMember]
        public PageOrientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        [DataMember]
        public AtlasSize Size { get; set; }
    }
}
