/*
 * Bundles a slide and a shape supplied by the caller. Also declares callback signatures for a
 * selected shape and for a shape whose string value changes from old to new.
 */
using Microsoft.Office.Interop.PowerPoint;

namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    public class ReportSelection
    {
        public Slide Slide { get; set; }
        public Shape Shape{ get;set;}

        public ReportSelection(Slide slide, Shape shape)
        {
            Slide  = slide;
            Shape = shape;
        }
    }

    public delegate void SelectionChangedHandler(Shape shape);

    public delegate void ShapeValueChangedHandler(Shape shape, string oldValue, string newValue);
}
