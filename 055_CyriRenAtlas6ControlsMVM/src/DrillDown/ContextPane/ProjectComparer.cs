/*
 * Tests two projects for structural equality, checking the name, the saved queries and every page
 * in order. Each check returns false at the first difference it finds. Pages are compared by
 * title, orientation, page layout, layout, visibility and aspect ratio. A layout is compared as a
 * dashboard, by its panes and layout string, or as a canvas, by the position and size of each
 * node.
 */
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane
{
    public static class ProjectComparer
    {
        public static bool IsSameProject(Project left, Project right)
        {
            // Exactly one null project means the two differ, and two null projects count as the
            // same.
            if ((left == null && right != null) || (left != null && right == null))
            {
                return false;
            }

            if (left == null && right == null)
            {
                return true;
            }

            // A null name counts as empty, so null and "" match; the comparison is otherwise exact
            // and case-sensitive.
            if (!(left.Name ?? string.Empty).Equals(right.Name ?? string.Empty))
            {
                return false;
            }

            if (!IsSameSavedQueries(left, right))
            {
                return false;
            }

            // Pages are compared by index, so the same pages in another order differ: [A, B]
            // against [B, A] fails on the first pair.
            if (!left.Pages.Count.Equals(right.Pages.Count))
            {
                return false;
            }

            for (var i = 0; i < left.Pages.Count; i++)
            {
                var l = left.Pages[i];
                var r = right.Pages[i];
                if (!IsSamePage(l, r))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsSameLayout(LayoutBase left, LayoutBase right)
        {
            // The left layout's type picks the check, and a right layout of another type gives
            // false.
            if (left is Dashboard)
            {
                return IsSameDashboard((Dashboard) left, right);
            }

            return IsSameCanvas((Canvas)left, right);
        }

        public static bool IsSameDashboard(Dashboard left, LayoutBase layout)
        {
            var other = layout as Dashboard;
            if (other == null)
            {
                return false;
            }

            // Panes are matched by index, and the layout string is only checked after every pane
            // matches.
            if (!left.DashboardPanes.Count.Equals(other.DashboardPanes.Count))
            {
                return false;
            }

            for (var i = 0; i < left.DashboardPanes.Count; i++)
            {
                var l = left.DashboardPanes[i];
                var r = other.DashboardPanes[i];
                if (!IsSameDashboardPane(l, r))
                {
                    return false;
                }
            }

            if (!(left.DashboardLayout ?? string.Empty).Equals(other.DashboardLayout ?? string.Empty))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only position, width and height count, and each is tested for exact equality.
        /// </summary>
        public static bool IsSameDiagramNode(DiagramNode left, DiagramNode other)
        {
            if (left.Position.X.Equals(other.Position.X))
            {
                if (left.Position.Y.Equals(other.Position.Y))
                {
                    if (left.Width.Equals(other.Width))
                    {
                        if (left.Height.Equals(other.Height))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public static bool IsSameDashboardPane(DashboardPane left, DashboardPane right)
        {
            // Only the pane id and title are compared, with null counting as empty.
            if ((left.PaneId ?? string.Empty).Equals(right.PaneId ?? string.Empty) &&
                (left.Title ?? string.Empty).Equals(right.Title ?? string.Empty))
            {
                return true;
            }

            return false;
        }

        public static bool IsSameCanvas(Canvas left, LayoutBase layout)
        {
            var other = layout as Canvas;
            if (other == null)
            {
                return false;
            }

            if (!left.DiagramNodes.Count.Equals(other.DiagramNodes.Count))
            {
                return false;
            }

            for (var i = 0; i < left.DiagramNodes.Count; i++)
            {
                var l = left.DiagramNodes[i];
                var r = other.DiagramNodes[i];
                if (!IsSameDiagramNode(l, r))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsSamePage(Page left, Page right)
        {
            if (!left.Title.Equals(right.Title))
            {
                return false;
            }

            if (!left.Orientation.Equals(right.Orientation))
            {
                return false;
            }

            if (!left.PageLayout.Equals(right.PageLayout))
            {
                return false;
            }

            if (!IsSameLayout(left.Layout, right.Layout))
            {
                return false;
            }

            if (!left.IsVisible.Equals(right.IsVisible))
            {
                return false;
            }

            // Two missing aspect ratios match, one missing makes the pages differ, and otherwise
            // IsEqual decides.
            if ((left.AspectRatio == null && right.AspectRatio != null) ||
                (left.AspectRatio != null && right.AspectRatio == null))
            {
                return false;
            }

            if ((left.AspectRatio != null) && !left.AspectRatio.IsEqual(right.AspectRatio))
            {
                return false;
            }

            return true;
        }

        private static bool IsSameSavedQueries(Project left, Project right)
        {
            var dictLeft = left.ContentIdToPresentationQueryDict;
            var dictRight = right.ContentIdToPresentationQueryDict;

            // The count check returns false early; SequenceEqual below would also catch a
            // difference in count.
            if (!dictLeft.Count.Equals(dictRight.Count))
            {
                return false;
            }


            // Keys must enumerate in the same order, so the same keys in a different order count
            // as different.
            if (!dictLeft.Keys.SequenceEqual(dictRight.Keys))
            {
                return false;
            }

            // Once the key sequences match, each key is known to exist in both dictionaries, so
            // indexing the right one cannot miss.
            foreach (var key in dictLeft.Keys)
            {
                var l = dictLeft[key];
                var r = dictRight[key];

                if (!QueryComparer.IsSameQuery(l, r))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
