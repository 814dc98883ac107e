using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace CyriRen.Atlas6.Controls.Wizards.FieldPropertiesEditor
{
    /// <summary>
    /// Flies a bitmap snapshot of a clicked list item toward the element set as AnimateTarget on
    /// its ListBox, using the adorner layer of RootGrid.
    /// </summary>
    public class ControlAnimator
    {
        //the control where to place the animation adorner in
        public UIElement RootGrid { get; set; }

        public ControlAnimator(UIElement rootGrid)
        {
            RootGrid = rootGrid;
        }

        //animation sources
        public FrameworkElement SourceItem { get; private set; }

        //the adorner object
        public AnimateListBoxItemAdorner AnimationAdorner { get; set; }

        //cast an windows UI element to an transparent bitmapsource
        static RenderTargetBitmap RenderToBitmap(FrameworkElement element)
        {
            double originX = 0;
            double originY = 0;
            // Fractional sizes are truncated, so a 120.6 px wide item gives a 120 pixel bitmap
            // rendered at 96 dpi.
            int pixelWidth = (int)(element.ActualWidth);
            int pixelHeight = (int)(element.ActualHeight);
            const double dpi = 96;

            PixelFormat pixelFormat = PixelFormats.Default;
            // Drawing through a VisualBrush into a rectangle at the origin captures the element
            // without its own offset within its parent.
            VisualBrush drawingBrush = new VisualBrush(element);
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            drawingContext.DrawRectangle(drawingBrush, null,
                new Rect(originX, originY, pixelWidth, pixelHeight));

            drawingContext.Close();

            RenderTargetBitmap bmp = new RenderTargetBitmap(pixelWidth, pixelHeight, dpi, dpi, pixelFormat);
            bmp.Render(drawingVisual);

            return bmp;
        }

        //returns a patents control, when the element is derived from the different control types
        //e.g. this function would return the control, where the clicked item was placed in, e.g. you pass the listboxitem in and 
        //get its listbox returned (where it is in)
        private static T GetParentOfType<T>(DependencyObject item) where T : class
        {
            // Walks up the visual tree until an element of type T is found; a parent that is not a
            // FrameworkElement ends the walk with null.
            if (item != null)
            {
                if (item is T)
                {
                    return (item as T);
                }
                return GetParentOfType<T>(VisualTreeHelper.GetParent(item) as FrameworkElement);
            }
            return default(T);
        }

        /// <summary>
        /// sender must sit inside a ListBoxItem whose ListBox has AnimateTarget set; otherwise a
        /// null reference is thrown.
        /// </summary>
        public void AnimateToTarget(object sender)
        {
            if (SourceItem != null)
            {
                // Restores the opacity of the item animated previously before a new one takes
                // over.
                SourceItem.Opacity = 1;
            }
            //determines where the item is placed (in which listbox/item)
            var sourceItem = GetParentOfType<ListBoxItem>(sender as DependencyObject);
            SourceItem = sourceItem;

            //gets the target of the source control
            var target = AnimateListBoxItemAdorner.GetAnimateTarget(GetParentOfType<ListBox>(sourceItem));

            //if the target control is not visible... do not animate the adorner
            if (!target.IsVisible) return;

            //calculating the distance between source and target control
            Point startPosition = sourceItem.TranslatePoint(new Point(0, 0), RootGrid);
            // Both points are in RootGrid coordinates, so their difference is the offset the
            // adorner travels.
            Point endPosition = target.TranslatePoint(new Point(0, 0), RootGrid);

            var moveVector = endPosition - startPosition;

            //insert the adorner into the specified layer
            var adornerLayer = AdornerLayer.GetAdornerLayer(RootGrid);

            var imageBrush = new ImageBrush(RenderToBitmap(SourceItem));
            var moveVisual = new Rectangle
            {
                Width = SourceItem.ActualWidth,
                Height = SourceItem.ActualHeight,
                Fill = imageBrush,
            };

            //if something is still going on, remove it!
            if (AnimationAdorner != null)
            {
                // Only one flight runs at a time; the earlier one is cancelled first so its
                // completion handler does not fire after removal.
                AnimationAdorner.Cancel();
                adornerLayer.Remove(AnimationAdorner);
            }
            //overrite adorner and insert it into the layer
            adornerLayer.Add(
                AnimationAdorner = new AnimateListBoxItemAdorner(RootGrid, moveVisual, startPosition, moveVector));

            // The lambda reads the field when it runs; Cancel stops a replaced adorner from
            // removing the one currently assigned.
            AnimationAdorner.AnimationCompleted += () => adornerLayer.Remove(AnimationAdorner);
        }
    }
}
