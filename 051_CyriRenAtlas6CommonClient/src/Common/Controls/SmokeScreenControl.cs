using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace CyriRen.Atlas6.CommonClient.Common.Controls
{
    /// <summary>
    /// A screen laid over an element, painted with ScreenBrush, that takes the mouse while it is
    /// shown so the element below can't be used.
    /// </summary>
    public class SmokeScreenControl : Adorner
    {
        private AdornerLayer _layer;

        public SmokeScreenControl(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = true;
        }

        public Brush ScreenBrush { get; set; }

        public void ShowSmokeScreen()
        {
            if (_layer != null)
                return;
            _layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            if (_layer != null)
                _layer.Add(this);
        }

        public void RemoveSmokeScreen()
        {
            if (_layer == null)
                return;
            _layer.Remove(this);
            _layer = null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(ScreenBrush ?? Brushes.Transparent, null, new Rect(AdornedElement.RenderSize));
        }
    }
}
