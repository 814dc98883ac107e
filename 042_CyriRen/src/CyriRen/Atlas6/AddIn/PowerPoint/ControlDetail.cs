/*
 * Records a slide's index and the value PowerPointCore.GetId returns for a shape, and derives a
 * label such as "Slide 3" from that index.
 */
using Microsoft.Office.Interop.PowerPoint;

namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    public class ControlDetail
    {
        public int SlideIndex { get; set; }

        public ControlDetail(Slide slide, Shape shape)
        {
            SlideIndex = slide.SlideIndex;
            ShapeName = PowerPointCore.GetId(shape);
        }

        public string SlideLabel => "Slide " + SlideIndex;

        public string ShapeName { get; set; }
    }
}
