/*
 * Extension methods that read PowerPoint selection and slide contents while keeping COM exceptions
 * from reaching callers. GetShapeRange and the private GetSlideShapes return null when their
 * argument is null or the property read throws, and they discard the exception. GetShapesList
 * copies a slide's shapes into a new list; on failure it logs through AtlasEventLog and returns
 * whatever was gathered, so callers get an empty or partial list rather than an exception.
 * GetShapesCount returns the collection's Count, or 0 for a null slide, a null Shapes result or a
 * logged error.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using System.Diagnostics;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    public static class PowerPointHelper
    {
        public static ShapeRange GetShapeRange(this Selection selection)
        {
            ShapeRange shapeRange = null;

            try
            {
                if (selection != null)
                {
                    shapeRange = selection.ShapeRange;
                }
            }
            catch
            {
                shapeRange = null;
            }

            return shapeRange;
        }

        static Shapes GetSlideShapes(this Slide slide)
        {
            Shapes shapes = null;

            try
            {
                if (slide != null)
                {
                    shapes = slide.Shapes;
                }
            }
            catch
            {
                shapes = null;
            }

            return shapes;
        }

        public static List<Shape> GetShapesList(this Slide slide)
        {
            List<Shape> shapes = new List<Shape>();

            try
            {
                if (slide != null)
                {
                    foreach (Shape shape in GetSlideShapes(slide))
                    {
                        shapes.Add(shape);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged rather than rethrown, so the caller cannot tell a failure
                // partway through enumeration from a slide with fewer shapes.
                AtlasEventLog.Write(ex.Message, ex, EventLogEntryType.Error);
            }

            return shapes;
        }

        public static int GetShapesCount(this Slide slide)
        {
            try
            {
                if (slide != null)
                {
                    Shapes shapes = GetSlideShapes(slide);

                    if (shapes != null)
                    {
                        return shapes.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex.Message, ex, EventLogEntryType.Error);
            }

            return 0;
        }
    }
}
