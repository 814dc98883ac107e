/*
 * Tests a report range that is about to be deleted against a list of other ranges, along columns
 * or along rows, and collects every range that overlaps it. Check stores its arguments in fields
 * that the per-axis methods read, so each call overwrites the state of the previous one.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class CheckCollisionForDelete
    {
        private List<RangeRect> _bounds;

        /// <summary>
        /// Only Columns and Rows are handled; any other insert type throws NotSupportedException.
        /// </summary>
        public CollisionResult Check(RangeRect target, RangeRect projectedTarget, List<RangeRect> bounds, ReportInsertType type)
        {
            CurrentTarget = target;
            ProjectedTarget = projectedTarget;
            _bounds = bounds;
            if (type == ReportInsertType.Columns)
            {
                return CheckColumns();
            }
            if (type == ReportInsertType.Rows)
            {
                return CheckRows();
            }
            throw new NotSupportedException($"Unsupported type for report collision detection: {type}");
        }

        private RangeRect CurrentTarget { get; set; }
        private RangeRect ProjectedTarget { get; set; }

        /// <summary>
        /// The first two tests flag a bound that holds the target's left edge or right edge, and
        /// the third flags a bound that holds the whole target. For a target over columns 3 to 5, a
        /// bound over column 4 alone fails all three and is caught only by the spanned test.
        /// </summary>
        private CollisionResult CheckColumns()
        {
            var result = new CollisionResult();

            foreach (var rangeRect in _bounds)
            {

                // A bound lying strictly inside the target, with neither of the target's edges
                // inside it, is flagged as spanned.
                var isLeftCollide = CurrentTarget.Left >= rangeRect.Left && !(CurrentTarget.Left > rangeRect.Right);
                var isRightCollide = CurrentTarget.Right <= rangeRect.Right && !(CurrentTarget.Right < rangeRect.Left);
                var isInside = CurrentTarget.Left >= rangeRect.Left && !(CurrentTarget.Right > rangeRect.Right);
                var isSpanned = rangeRect.Left >= CurrentTarget.Left && rangeRect.Right <= CurrentTarget.Right;
                if (isLeftCollide || isRightCollide || isInside || isSpanned)
                {
                    result.Add(CurrentTarget, rangeRect);
                }
            }
            return result;
        }

        private CollisionResult CheckRows()
        {
            var result = new CollisionResult();

            foreach (var rangeRect in _bounds)
            {
                // Any overlap of the row spans counts, edges included. For target rows 10 to 12, a
                // bound over rows 12 to 20 collides and one over rows 13 to 20 does not.
                var isTopCollide = rangeRect.Bottom >= CurrentTarget.Top && !(rangeRect.Top > CurrentTarget.Bottom);
                if (isTopCollide)
                {
                    result.Add(CurrentTarget, rangeRect);
                }
            }

            return result;
        }
    }
}
