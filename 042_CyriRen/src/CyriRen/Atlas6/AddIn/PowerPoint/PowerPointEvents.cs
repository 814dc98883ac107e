/*
 * Watches PowerPoint selection changes and turns them into two events. SelectionChanged fires when
 * a single shape becomes selected, or when the same shape stays selected and holds a table.
 * ValueChanged fires when the selection leaves a tagged shape whose text differs from the text
 * recorded when it was entered. The selected shape's tag, entry text and slide range are kept in
 * fields between callbacks.
 */
using Microsoft.Office.Interop.PowerPoint;

namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    public class PowerPointEvents
    {
        private Application Application { get; set; }

        public PowerPointEvents(Application application)
        {
            Application = application;
            // Subscribes in the constructor, so events are tracked for the whole life of the
            // instance.
            Application.WindowSelectionChange += OnSelectionChanged;
        }

        private void OnSelectionChanged(Selection selection)
        {
            if (selection.Type == PpSelectionType.ppSelectionShapes || selection.Type == PpSelectionType.ppSelectionText)
            {
                // Selections of several shapes are ignored apart from updating the current slide.
                if (selection.ShapeRange.Count == 1)
                {
                    // selected shape has not changed
                    if (PowerPointCore.GetId(selection.ShapeRange).Equals(_currentShapeName))
                    {
                        if (PowerPointCore.GetTableAtSelection(selection.ShapeRange) != null)
                        {
                            if (SelectionChanged != null)
                                SelectionChanged(selection.ShapeRange[1]);
                        }
                    }
                    // Shape is another than the current shape
                    else
                    {
                        // if _currentShapeName has value, then perform value change event on the old shape text
                        PerformValueChangeEvent();

                        // Store the value of the newly selected shape
                        _currentShapeName = PowerPointCore.GetId(selection.ShapeRange);
                        // Store the original values of the newly selected shape
                        _enterShapeText = PowerPointCore.GetShapeText(selection.ShapeRange);

                        if (SelectionChanged != null)
                            SelectionChanged(selection.ShapeRange[1]);
                    }
                }
            }
            else
            {
                // A non-shape selection ends editing of the previous shape, so its change is
                // reported and the tracked state is cleared.
                PerformValueChangeEvent();
                
                _currentShapeName = string.Empty;
                _enterShapeText = string.Empty;
            }

            // Updated last, so PerformValueChangeEvent earlier in this callback still looks up the
            // old shape on the slide it came from.
            _currentSlide = PowerPointCore.GetSlideSelection(selection);
        }

        /// <summary>
        /// Does nothing before a shape has been tracked, because _currentShapeName is then null or
        /// empty.
        /// </summary>
        private void PerformValueChangeEvent()
        {
            if (!string.IsNullOrEmpty(_currentShapeName))
            {
                var previousShape = PowerPointCore.GetShapeById(_currentSlide, _currentShapeName);
                RaiseValueChanged(previousShape);
            }
        }

        /// <summary>
        /// ValueChanged receives the text recorded on entry as its second argument and the shape's
        /// current text as its third. For example, a shape entered with "x" and edited to "y"
        /// raises ValueChanged(shape, "x", "y"). Unchanged text and a null shape raise nothing.
        /// </summary>
        public void RaiseValueChanged(Shape previousShape)
        {
            if (previousShape != null)
            {
                var previousText = PowerPointCore.GetShapeText(previousShape);
                var newText = _enterShapeText;
                if (!newText.Equals(previousText))
                {
                    if (ValueChanged != null)
                        ValueChanged(previousShape, newText, previousText);
                }
            }
        }

        /// <summary>
        /// Slide range of the last selection, used to find the previously selected shape by its
        /// tag.
        /// </summary>
        private SlideRange _currentSlide;
        private string _currentShapeName;
        private string _enterShapeText;

        public event ShapeValueChangedHandler ValueChanged;
        public event SelectionChangedHandler SelectionChanged;
    }
}
