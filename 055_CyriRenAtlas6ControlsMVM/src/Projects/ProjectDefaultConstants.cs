/*
 * Supplies default page geometry and project-type rules. An orientation picks a 16:9 or 9:16
 * ratio; DefaultPageSize then keeps one side of the 1400 by 787 base page and derives the other
 * side from that ratio, while SizeRatioByHeight and SizeRatioByWidth scale a ratio to a given
 * side. The type lists say which project types a project may switch to and which may be drilled
 * down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Projects
{
    /// <summary>
    /// Project default values
    /// </summary>
    public class ProjectDefaultConstants
    {
        public const int MaxLastModifiedProjectsCount = 10;
        /// <summary>
        /// ProjectViewModel passes this height to SizeRatioByHeight, so a 16:9 ratio gives a page
        /// thumbnail of about 213.33 by 120.
        /// </summary>
        public const double ThumbnailHeight = 120.0;

        /// <summary>
        /// The base page: horizontal pages keep this width and vertical pages keep the height
        /// below.
        /// </summary>
        private const double PageWidth = 1400.0;
        private const double PageHeight = 787.0;

        private static Size HorizontalAspectRatio
        {
            get { return new Size(16, 9); }
        }

        private static Size VerticalAspectRatio
        {
            get { return new Size(9,16); }
        }

        /// <summary>
        /// Default values for different orientations
        /// </summary>
        public static Size DefaultPageSize(PageOrientation orientation, Size aspectRatio)
        {
            double pageWidth = PageWidth;
            double pageHeight = PageHeight;
            switch (orientation)
            {
                case PageOrientation.Horizontal:
                    // Width stays 1400 and height follows the ratio, e.g. 16:9 gives 9 / 16 * 1400
                    // = 787.5, not the 787 constant.
                    pageHeight = aspectRatio.Height / aspectRatio.Width * pageWidth;
                    break;

                case PageOrientation.Vertical:
                    // Height stays 787 and width follows the ratio, e.g. 9:16 gives 9 / 16 * 787 =
                    // 442.6875.
                    pageWidth = aspectRatio.Width / aspectRatio.Height * pageHeight;
                    break;
                default:
                    // Any orientation outside the two cases, including an undefined cast value,
                    // throws.
                    throw new ArgumentOutOfRangeException();
            }

            return new Size(pageWidth, pageHeight);
        }

        /// <summary>
        /// Get aspect ratio for the specified orientation
        /// </summary>
        public static Size DefaultAspectRatio(PageOrientation orientation)
        {
            Size ratio;
            switch (orientation)
            {
                case PageOrientation.Horizontal:
                    //16:9
                    ratio = HorizontalAspectRatio;
                    break;
                case PageOrientation.Vertical:
                    //9:16
                    ratio = VerticalAspectRatio;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("GetAspectRatio failed: Unsupported page orientation {0}.", orientation));
            }
            return ratio;
        }

        /// <summary>
        /// Get page size using fixed aspect ratio and fixed height
        /// </summary>
        public static Size SizeRatioByHeight(Size aspectRatio, double height)
        {
            Size pageSize;
            // Division in double does not throw, so a ratio with zero height gives an infinite or
            // NaN width. Example: 16:9 at height 120 gives 213.33.
            double width = aspectRatio.Width / aspectRatio.Height * height;
            pageSize = new Size(width, height);
            return pageSize;
        }

        /// <summary>
        /// Get page size using fixed aspect ratio and fixed width
        /// </summary>
        public static Size SizeRatioByWidth(Size aspectRatio, double width)
        {
            Size pageSize;
            // Example: 9:16 at width 400 gives 16 / 9 * 400 = 711.11.
            double height = aspectRatio.Height / aspectRatio.Width * width;
            pageSize = new Size(width, height);
            return pageSize;
        }

        /// <summary>
        /// Project types that can be switched into
        /// </summary>
        public static IList<ProjectType> SwitchTargetProjectTypes(ProjectType fromType)
        {
            switch (fromType)
            {
                case ProjectType.Presentation:
                case ProjectType.InformationWall:
                    // These two types can switch between each other, and the list includes the
                    // source type itself.
                    return new[] { ProjectType.Presentation, ProjectType.InformationWall };
                case ProjectType.Poster:
                    // A poster gets the same two targets, so Poster never appears as a target;
                    // Template and other types throw.
                    return new[] { ProjectType.Presentation, ProjectType.InformationWall };
                default:
                    throw new ArgumentOutOfRangeException("Unsupported project type " + fromType);
            }
        }

        /// <summary>
        /// Project types that can be drilled down
        /// </summary>
        public static IList<ProjectType> GetSupportedDrillDownProjectTypes()
        {
            // A new array is built on each call; as an IList it has a fixed size, so Add or Remove
            // on it throws NotSupportedException.
            return new[] { ProjectType.InformationWall, ProjectType.Poster };
        }
    }
}
