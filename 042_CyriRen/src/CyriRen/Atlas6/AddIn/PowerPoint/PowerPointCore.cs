/*
 * Extension and helper methods for PowerPoint interop: finding shapes by the "AtlasId" tag,
 * reading and writing shape text, and working out the active slide, window and presentation. They
 * also read table selections and select slides and shapes. Other helpers build on GetId,
 * GetShapeText and GetSelectedCell. Many methods catch exceptions from interop calls and return
 * null, an empty string, -1 or nothing instead, so callers must handle those results.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    public static class PowerPointCore
    {
        /// <summary>
        /// DebuggerStepThrough makes the debugger step over this method. Reading SlideRange can
        /// throw when the selection holds no slides, and the method then returns null.
        /// </summary>
        [DebuggerStepThrough]
        public static SlideRange GetSlideSelection(this Selection selection)
        {
            try
            {
                return selection.SlideRange;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Scans the shapes of the range and returns the first one whose "AtlasId" tag equals
        /// shapeTitle, or null when no shape matches.
        /// </summary>
        public static Shape GetShapeById(SlideRange slide, string shapeTitle)
        {
            foreach (Shape shape in slide.Shapes)
            {
                if (GetId(shape).Equals(shapeTitle))
                    return shape;
            }
            return null;
        }

        /// <summary>
        /// A shape's parent may be the Slide itself or a SlideRange. In the second case the slide
        /// is looked up again through the owning presentation by its 1-based SlideIndex. Any other
        /// parent gives null.
        /// </summary>
        public static Slide GetSlide(this Shape shape)
        {
            if (shape.Parent is Slide)
                return shape.Parent as Slide;
            if (shape.Parent is SlideRange)
            {
                var slideRange = shape.Parent as SlideRange;
                var presentation = slideRange.Parent as Presentation;
                if (presentation != null)
                    return presentation.Slides[slideRange.SlideIndex];
            }
            return null;
        }

        /// <summary>
        /// Searches slides in presentation order and shapes in each slide's order, returning the
        /// first shape tagged with shapeTitle.
        /// </summary>
        public static Shape GetShapeById(this Presentation presentation, string shapeTitle)
        {
            foreach (Slide slide in presentation.Slides)
            {
                foreach (Shape shape in slide.Shapes)
                {
                    if (GetId(shape).Equals(shapeTitle))
                        return shape;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string, not null, when the range has no text frame.
        /// </summary>
        public static string GetShapeText(ShapeRange shape)
        {
            var textFrame = GetShapeTextRange(shape);

            if (textFrame != null)
            { 
                return textFrame.Text;
            }
            else
                return "";
        }

        /// <summary>
        /// Returns null for shapes without a text frame, such as pictures, so callers need not
        /// catch an interop error.
        /// </summary>
        public static TextRange2 GetShapeTextRange(Shape shape)
        {
            if (shape.HasTextFrame == MsoTriState.msoTrue)
            {
                return shape.TextFrame2.TextRange;
            }
            return null;
        }

        public static TextRange2 GetShapeTextRange(ShapeRange shape)
        {
            if (shape.HasTextFrame == MsoTriState.msoTrue)
            {
                return shape.TextFrame2.TextRange;
            }
            return null;
        }

        public static string GetShapeText(Shape shape)
        {
            var textFrame = GetShapeTextRange(shape);

            if (textFrame != null)
            {
                return textFrame.Text;
            }
            else
                return "";
        }

        /// <summary>
        /// Assumes the shape has a text frame; unlike GetShapeTextRange, it does not test
        /// HasTextFrame first.
        /// </summary>
        public static void SetShapeText(Shape shape, string text)
        {
            shape.TextFrame2.TextRange.Text = text;
        }

        /// <summary>
        /// Returns true for every window when reading ShowWindowsInTaskbar succeeds. Otherwise it
        /// returns true only if ActiveWindow is the same object reference as window, and true again
        /// if that read throws.
        /// </summary>
        [DebuggerStepThrough]
        public static bool IsActiveWindow(Application application, object window)
        {
            bool isSdi;
            try
            {
                var showWindowsInTaskbar = application.ShowWindowsInTaskbar;
                isSdi = true;
            }
            catch
            {
                isSdi = false;
            }

            try
            {
                if (isSdi)
                    return true;
                return (object)application.ActiveWindow == window;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Stores name in the shape's "AtlasId" tag, which GetId and both GetShapeById methods read
        /// back. Returns the shape so calls can be chained.
        /// </summary>
        public static Shape SetId(this Shape shape, string name)
        {
            shape.Tags.Add("AtlasId", name);
            return shape;
        }

        public static string GetId(this Shape shape)
        {
            return shape.Tags["AtlasId"];
        }

        public static string GetId(this ShapeRange shape)
        {
            return shape.Tags["AtlasId"];
        }

        /// <summary>
        /// Interop collections are 1-based, so the loop runs from 1 to Count inclusive. Shapes are
        /// yielded lazily, and Count is read again on each pass.
        /// </summary>
        public static IEnumerable<Shape> GetShapes(this Slide slide)
        {
            for (int i = 1; i <= slide.Shapes.Count; i++)
            {
                yield return slide.Shapes[i];
            }
        }

        /// <summary>
        /// slideIndex is 1-based, as in the PowerPoint Slides collection.
        /// </summary>
        public static Slide GetSlideByIndex(this Application application, int slideIndex)
        {
            return application.ActivePresentation.Slides[slideIndex];
        }

        public static Slide GetActiveSlide(this Application application)
        {
            Slide slide = null;
            // Get Selected Slide
            var documentWindow = application.ActiveWindow;
            // In a slide show the slide comes from the show's view. In the editing view it is the
            // first slide of the selected SlideRange.
            if (documentWindow is SlideShowWindow)
            {
                slide = (Slide)documentWindow.View.Slide;
            }
            else
            {
                try
                {
                    var selection = GetSlideSelection(documentWindow.Selection);
                    if (selection != null)
                        slide = selection[1];
                }
                catch (Exception exc)
                {
                    // Failures are logged and reported as null rather than thrown.
                    Common.AtlasEventLog.Write(exc);
                    slide = null;
                }
            }
            return slide;
        }

        public static Table GetTableAtSelection(Shape shapeRange)
        {
            if (shapeRange != null)
                if (shapeRange.HasTable == MsoTriState.msoTrue)
                    return shapeRange.Table;

            return null;
        }

        public static Table GetTableAtSelection(ShapeRange shapeRange)
        {
            if (shapeRange != null)
                if (shapeRange.HasTable == MsoTriState.msoTrue)
                    return shapeRange.Table;

            return null;
        }

        /// <summary>
        /// Returns the text of every cell in the row that holds the first selected cell.
        /// </summary>
        public static IEnumerable<object> GetRowValuesFromSelection(Shape shape)
        {
            int selectedRow, selectedCol;
            // GetSelectedCell returns null when no cell is selected, and an empty sequence is
            // then returned.
            var row = GetSelectedCell(shape, out selectedRow, out selectedCol);
            if (row == null)
                return Enumerable.Empty<object>();
            return EnumerateTableRow(row);
        }

        /// <summary>
        /// Lazy: each cell's text is read only when the sequence is enumerated. Cells without a
        /// text frame give "".
        /// </summary>
        private static IEnumerable<object> EnumerateTableRow(Row tablerow)
        {
            return tablerow.Cells.Cast<Cell>().Select(cell => GetShapeText(cell.Shape));
        }

        /// <summary>
        /// Returns -1 when the shape has no table or no cell is selected.
        /// </summary>
        public static int GetSelectedTableColumnIndex(Shape shape)
        {
            int selectedRow, selectedCol;
            GetSelectedCell(shape, out selectedRow, out selectedCol);
            return selectedCol;
        }

        /// <summary>
        /// Walks rows, then cells, and stops at the first selected cell. The out indices are
        /// zero-based counters, unlike the 1-based interop indices. For example, a selection at the
        /// second row and third column gives selectedRow 1 and selectedCol 2. If no cell is found,
        /// both stay -1 and the method returns null. Exceptions are logged and not rethrown.
        /// </summary>
        public static Row GetSelectedCell(Shape shape, out int selectedRow, out int selectedCol)
        {
            var tablerow = (Row)null;
            selectedRow = selectedCol = -1;

            try
            {
                if (shape.HasTable == MsoTriState.msoTrue)
                {
                    var table = shape.Table;
                    int rowIndex = 0;
                    foreach (Row row in table.Rows)
                    {
                        int colIndex = 0;
                        foreach (Cell cell in row.Cells)
                        {
                            if (cell.Selected)
                            {
                                selectedRow = rowIndex;
                                selectedCol = colIndex;
                                tablerow = row;
                                break;
                            }
                            colIndex++;
                        }
                        if (tablerow != null)
                            break;
                        rowIndex++;
                    }
                }
            }
            catch (Exception exc)
            {
                Common.AtlasEventLog.Write(exc);
            }

            return tablerow;
        }

        /// <summary>
        /// Uses the text of the first table row (Rows[1]) as column labels. A table with no rows
        /// yields nothing.
        /// </summary>
        public static IEnumerable<string> GetTableColumnLabels(Table table)
        {
            if (table.Rows.Count > 0)
            {
                foreach (var item in EnumerateTableRow(table.Rows[1]))
                {
                    yield return item.ToString();
                }
            }
        }

        public static Presentation GetActivePresentation(Application application)
        {
            try
            {
                // Returns null when no presentation is open, because reading ActivePresentation
                // then would fail. Any other failure also gives null.
                return (application.Presentations.Count > 0) ? application.ActivePresentation : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Selection errors are ignored, so a shape that cannot be selected is silently left
        /// unselected.
        /// </summary>
        public static void SelectShape(Shape shape)
        {
            try
            {
                if (shape != null)
                    shape.Select(MsoTriState.msoTrue);
            }
            catch { }
        }

        public static void SelectSlide(Slide slide)
        {
            try
            {
                if (slide != null)
                    slide.Select();
            }
            catch { }
        }

        /// <summary>
        /// Selects the slide before the shape, and skips either one when it is null.
        /// </summary>
        internal static void SelectShape(Slide slide, Shape shape)
        {
            try
            {
                if (slide != null)
                    SelectSlide(slide);
                if (shape != null)
                    SelectShape(shape);
            }
            catch (Exception) { }
        }
    }
}
