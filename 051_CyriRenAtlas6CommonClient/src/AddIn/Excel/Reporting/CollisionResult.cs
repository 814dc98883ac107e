/*
 * Collects the distinct ranges involved in collisions and flags whether any collision occurred.
 */
using System.Collections.Generic;

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Reporting
{
    public class CollisionResult
    {
        /// <summary>
        /// Skips ranges it already holds, so a target colliding with many bounds appears once.
        /// IsCollide becomes true on the first call.
        /// </summary>
        public void Add(RangeRect first, RangeRect second)
        {
            if (!CollidingItems.Contains(first))
            {
                CollidingItems.Add(first);
            }

            if (!CollidingItems.Contains(second))
            {
                CollidingItems.Add(second);
            }

            IsCollide = true;
        }

        public bool IsCollide { get; set; }

        public List<RangeRect> CollidingItems = new List<RangeRect>();
    }
}
