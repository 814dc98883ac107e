/*
 * Tests a report range that is about to be inserted against other ranges, along columns or along
 * rows, and gathers each range that overlaps it. Its arguments are kept in fields that are
 * overwritten on each call.
 */
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class CheckCollisionForInsert
    {
        private List<RangeRect> _bounds;

        /// <summary>
        /// Throws NotSupportedException for any type other than Columns or Rows.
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

            throw new NotSupportedException("Unsupported type: " + type);
        }

        private RangeRect CurrentTarget { get; set; }

        private RangeRect ProjectedTarget { get; set; }

        /// <summary>
        /// Flags a bound that holds the target's left edge, its right edge, or the whole target.
        /// There is no spanned test, so for a target over columns 3 to 5, a bound over column 4
        /// alone is not reported.
        /// </summary>
        private CollisionResult CheckColumns()
        {
            var result = new CollisionResult();
            foreach (var rangeRect in _bounds)
            {
                var isLeftCollide = CurrentTarget.Left >= rangeRect.Left && !(CurrentTarget.Left > rangeRect.Right);
                var isRightCollide = CurrentTarget.Right <= rangeRect.Right && !(CurrentTarget.Right < rangeRect.Left);
                var isNewLineInside = (CurrentTarget.Left >= rangeRect.Left && !(CurrentTarget.Right > rangeRect.Right));
                if (isLeftCollide || isRightCollide || isNewLineInside)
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
                // Reports every bound whose row span overlaps the target's span, with shared edge
                // rows counting as overlap.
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
