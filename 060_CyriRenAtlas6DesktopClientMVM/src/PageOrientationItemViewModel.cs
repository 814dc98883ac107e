/*
 * Wraps a PageOrientation with a display label and builds the orientation choices offered for each
 * ProjectType. The constructor takes the label from AtlasLabel. GetProjectDefaults creates new
 * items on each call and replaces the labels for widgets.
 */
using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.DesktopClient.MVM
{
    public class PageOrientationItemViewModel : ViewModelBase
    {
        public PageOrientation Orientation { get; private set; }
        public string Label { get; set; }

        /// <summary>
        /// Only Landscape and Portrait are accepted. Any other enum value throws
        /// ArgumentOutOfRangeException, so every constructed item has a label.
        /// </summary>
        public PageOrientationItemViewModel(PageOrientation orientation)
        {
            Orientation = orientation;

            switch (Orientation)
            {
                case PageOrientation.Landscape:
                    Label = AtlasLabel.Instance.Landscape;
                    break;
                case PageOrientation.Portrait:
                    Label = AtlasLabel.Instance.Portrait;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns a new array on each call, so changing an item's Label affects only that caller's
        /// copy. The order differs by project: Landscape comes first for the FlexFilmFlyer types,
        /// but Portrait comes first for Widget. A project type not listed here throws.
        /// </summary>
        public static PageOrientationItemViewModel[] GetProjectDefaults(ProjectType projectType)
        {
            switch (projectType)
            {
                case ProjectType.FlexFilmFlyer:
                    return new[]
                        {
                            new PageOrientationItemViewModel(PageOrientation.Landscape),
                            new PageOrientationItemViewModel(PageOrientation.Portrait)
                        };
                case ProjectType.FlexFilmFlyerStory:
                    return new[]
                        {
                            new PageOrientationItemViewModel(PageOrientation.Landscape),
                            new PageOrientationItemViewModel(PageOrientation.Portrait)
                        };
                case ProjectType.FlyerStory:
                    return new[]
                        {
                            new PageOrientationItemViewModel(PageOrientation.Portrait)
                        };
                case ProjectType.Widget:
                    return new[]
                        {
                            new PageOrientationItemViewModel(PageOrientation.Portrait){Label = "Sidebar"},
                            new PageOrientationItemViewModel(PageOrientation.Landscape){Label = "Desktop"},
                        };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
