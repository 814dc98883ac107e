/*
 * Converts points and rectangles between device pixels and device-independent units using the
 * system DPI. The DPI is read once, in the static constructor, through reflection on non-public
 * SystemParameters properties. Two scale matrices are built from it and shared by every call. If
 * the read fails, the error is logged and both axes fall back to 96, which makes both matrices
 * identity.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Reflection;

using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class DpiHelper
    {
        private static Matrix TransformToDipMatrix;
        private static Matrix TransformFromDipMatrix;

        /// <summary>
        /// DpiX supplies the horizontal value and Dpi the vertical one; both are cast to int, so a
        /// missing property or a different value type ends up in the catch.
        /// </summary>
        static DpiHelper()
        {
            double dpiX;
            double dpiY;

            try
            {
                var dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                var dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
                dpiX = (int) dpiXProperty.GetValue(null, null);
                dpiY = (int) dpiYProperty.GetValue(null, null);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to get system DPI", ex, EventLogEntryType.Error);
                dpiX = dpiY = 96;
            }

            {
                var matrix = Matrix.Identity;
                // At 144 DPI this scales by 96/144, so device point (300, 150) becomes (200, 100).
                matrix.Scale(96d/dpiX, 96d/dpiY);
                TransformToDipMatrix = matrix;
            }
            {
                var matrix = Matrix.Identity;
                matrix.Scale(dpiX/96d, dpiY/96d);
                TransformFromDipMatrix = matrix;
            }
        }

        public static Rect DeviceToLogical(Rect rect)
        {
            var topLeft = DeviceToLogical(rect.TopLeft);
            var bottomRight = DeviceToLogical(rect.BottomRight);
            return new Rect(topLeft, bottomRight);
        }

        public static Point DeviceToLogical(Point point)
        {
            return TransformToDipMatrix.Transform(point);
        }

        /// <summary>
        /// Multiplies by dpi/96, the inverse of DeviceToLogical: at 144 DPI, (200, 100) becomes
        /// (300, 150).
        /// </summary>
        public static Point LogicalFromDevice(Point point)
        {
            return TransformFromDipMatrix.Transform(point);
        }
    }
}
