using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CyriRen.Atlas6.Scheduler.MVM.Reporter.API
{
    /// <summary>
    /// Event handlers for anything we need to keep an eye on after a ReportWorkbook has been instantiated.
    /// </summary>
    public class WorkbookEvents
    {
        #region Fields

        /// <summary>
        /// Weak references let tracked ranges be collected once nothing else holds them. Dead
        /// entries are pruned in GetRanges, so this list can hold stale references between events.
        /// </summary>
        private readonly List<WeakReference<AsposeRange>> WeakRanges = new List<WeakReference<AsposeRange>>();

        #endregion

        #region Constructors
        
        public WorkbookEvents()
        {
            
        }

        #endregion

        #region High-level events

        /// <summary>
        /// Reset any internal state so that this object can be re-used from a performance-pooled instance of ReportWorkbook.
        /// </summary>
        public void Reset()
        {
            // This drops every tracked range without touching the ranges themselves, so ranges
            // registered before a pooled reuse are no longer adjusted by later events.
            WeakRanges.Clear();
        }

        /// <summary>
        /// A new row has been inserted at the supplied row index.
        /// </summary>
        /// <param name="row">One-based row index.</param>
        /// <param name="numRows">Number of rows.</param>
        public void OnInsertRow(int row, int numRows)
        {
            // ToList takes a snapshot, because GetRanges prunes dead entries from WeakRanges while
            // it enumerates.
            foreach (var weak in GetRanges().ToList())
            {
                var asposeRange = weak.Range;
                var range = asposeRange;

                /* If, originally, we were in the top-left (start) cell, we shift down, but remain in the top-left cell */
                if (row >= asposeRange.Top && row <= asposeRange.Bottom)
                {
                    // An insert anywhere from Top to Bottom grows the range and keeps its top. For
                    // example, rows 5-10 with 2 rows inserted at 7 become rows 5-12.
                    range = Resize(asposeRange, numRows: range.RowCount + numRows);
                }

                // This tests the original Top, so a range that was just resized is never also
                // shifted.
                if (row < asposeRange.Top)
                {
                    range = Offset(range, rowOffset: numRows);
                }

                // Update in-place.
                asposeRange.Range = range.Range;
            }
        }

        /// <summary>
        /// One or more rows have been deleted at the supplied row index.
        /// </summary>
        /// <param name="row">One-based row index.</param>
        /// <param name="numRows">Number of rows.</param>
        public void OnDeleteRow(int row, int numRows)
        {
            // Resize and Offset run inside this block, so any Register call they trigger is
            // ignored rather than adding a new tracked range.
            DisableRegistration(() =>
            {
                foreach (var weak in GetRanges().ToList())
                {
                    var asposeRange = weak.Range;
                    var range = asposeRange;
                    bool isRemove = false;

                    /* If the range was within the deleted range, we need to remove it */
                    if (row > asposeRange.Top || row + numRows - 1 < asposeRange.Bottom)
                    {
                        // Deleted range range encapsulates the declared range's start row, so we can safely shrink the declared range's height because it's still entirely relevant.
                        if (row >= asposeRange.Top && row <= asposeRange.Bottom)
                        {
                            // Worked example: range rows 5-10 (6 rows), delete 3 rows at row 5.
                            // finalRow = 7, 3 rows intersect, and the range shrinks to 3 rows.
                            int finalRow = row + numRows - 1;
                            int numRowsIntersected = Math.Min(finalRow, asposeRange.Bottom) - row + 1;
                            int rowCount = range.RowCount - numRowsIntersected;
                            // Every row of the range was deleted, so nothing remains to track.
                            if (rowCount <= 0)
                            {
                                isRemove = true;
                            }
                            else
                            {
                                range = Resize(range, numRows: rowCount);
                            }
                        }
                        if (row < asposeRange.Top)
                        {
                            // Worked example: Top 10, delete 4 rows at row 3, so newTop = 6 and
                            // the range moves up 4 rows.
                            int newTop = asposeRange.Top - numRows;
                            // Rows are one-based, so a top of 0 or less cannot be addressed.
                            if (newTop <= 0)
                            {
                                isRemove = true;
                            }
                            else
                            {
                                range = Offset(range, rowOffset: -numRows);
                            }
                        }
                    }

                    // Always update in-place.
                    asposeRange.Range = range.Range;

                    /* If the range falls outside the deleted range, we can safely remove it because they're no longer referrable cells */
                    if (isRemove)
                    {
                        // Removal is by the weak reference itself, which is why WeakRangeEntry
                        // carries it.
                        WeakRanges.Remove(weak.Reference);
                    }
                }
            });
        }

        /// <summary>
        /// Cells have been shifted down along the supplied range.
        /// </summary>
        /// <param name="startRow">One-based start row.</param>
        /// <param name="startColumn">One-based start column.</param>
        /// <param name="endRow">One-based final row.</param>
        /// <param name="endColumn">One-based final column.</param>
        public void OnShiftDown(int startRow, int startColumn, int endRow, int endColumn)
        {
            // The snapshot is taken before registration is disabled, so it holds only ranges
            // registered before this event.
            var ranges = GetRanges().ToList();
            // Inclusive bounds: rows 4 to 6 give numRows 3.
            int numRows = endRow - startRow + 1;
            DisableRegistration(() =>
            {
                foreach (var weak in ranges)
                {
                    var asposeRange = weak.Range;
                    var range = asposeRange;

                    // Only ranges whose columns overlap the shifted block are affected. All other
                    // ranges keep their address.
                    if (asposeRange.Right >= startColumn && asposeRange.Left <= endColumn)
                    {
                        // The range contains startRow, so it stretches by numRows and keeps its
                        // top.
                        if (asposeRange.Top <= startRow && asposeRange.Bottom >= startRow)
                        {
                            range = Resize(range, numRows: asposeRange.RowCount + numRows);
                        }
                        else if (asposeRange.Top >= startRow)
                        {
                            // The range lies wholly at or below the shifted block, so it moves
                            // down by numRows.
                            range = Offset(range, rowOffset: numRows);
                        }

                        // Update in-place.
                        asposeRange.Range = range.Range;
                    }
                }
            });
        }

        /// <summary>
        /// Cells have been shifted up along the supplied range.
        /// </summary>
        /// <param name="startRow">One-based start row.</param>
        /// <param name="startColumn">One-based start column.</param>
        /// <param name="endRow">One-based final row.</param>
        /// <param name="endColumn">One-based final column.</param>
        public void OnShiftUp(int startRow, int startColumn, int endRow, int endColumn)
        {
            var ranges = GetRanges().ToList();
            // Inclusive bounds: rows 4 to 6 give numRows 3.
            int numRows = endRow - startRow + 1;
            DisableRegistration(() =>
            {
                foreach (var weak in ranges)
                {
                    var asposeRange = weak.Range;
                    var range = asposeRange;

                    // Only ranges whose columns overlap the shifted block are affected.
                    if (asposeRange.Right >= startColumn && asposeRange.Left <= endColumn)
                    {
                        if (asposeRange.Top <= startRow && asposeRange.Bottom >= startRow)
                        {
                            // The range contains startRow, so it loses the shifted rows that fall inside it.
                            int rowCount = asposeRange.RowCount - (Math.Min(endRow, asposeRange.Bottom) - startRow + 1);
                            if (rowCount <= 0)
                            {
                                WeakRanges.Remove(weak.Reference);
                                continue;
                            }
                            range = Resize(range, numRows: rowCount);
                        }
                        else if (asposeRange.Top >= startRow)
                        {
                            // The range lies at or below startRow, so it moves up by numRows.
                            range = Offset(range, rowOffset: -numRows);
                        }

                        // Update in-place.
                        asposeRange.Range = range.Range;
                    }
                }
            });
        }

        /// <summary>
        /// Disables revision of registered cell ranges while executing the callback. Useful when setting our own properties while handling events.
        /// </summary>
        /// <param name="callback">The action to run while registration is disabled.</param>
        private void DisableRegistration(Action callback)
        {
            // Keeping the previous value lets nested calls restore the outer state instead of
            // re-enabling registration too early.
            var isDisableRangeRegistration = IsDisableRangeRegistration;
            IsDisableRangeRegistration = true;
            try
            {
                callback();
            }
            finally
            {
                // The finally block restores the flag even if the callback throws, so a failed
                // handler cannot leave registration disabled for good.
                IsDisableRangeRegistration = isDisableRangeRegistration;
            }
        }

        /// <summary>
        /// A new column has been inserted at the supplied column index.
        /// </summary>
        /// <param name="column">One-based column index.</param>
        /// <param name="numColumns">Number of columns.</param>
        public void OnInsertColumn(int column, int numColumns)
        {
            var ranges = GetRanges().ToList();
            DisableRegistration(() =>
            {
                foreach (var weak in ranges)
                {
                    var asposeRange = weak.Range;
                    var range = asposeRange;

                    /* If, originally, we were in the top-left (start) cell, we shift down, but remain in the top-left cell */
                    if (column >= asposeRange.Left && column <= asposeRange.Right)
                    {
                        // The range grows by numColumns and keeps its left edge when the insert
                        // column falls from Left to Right.
                        range = Resize(asposeRange, numColumns: range.ColumnCount + numColumns);
                    }

                    // This tests the original Left, so a resized range is not also shifted.
                    if (column < asposeRange.Left)
                    {
                        range = Offset(range, columnOffset: numColumns);
                    }

                    // Update in-place.
                    asposeRange.Range = range.Range;
                }
            });
        }

        /// <summary>
        /// One or more columns have been deleted at the supplied column index.
        /// </summary>
        /// <param name="column">One-based column index.</param>
        /// <param name="numColumns">Number of columns.</param>
        public void OnDeleteColumn(int column, int numColumns)
        {
            var ranges = GetRanges();
            DisableRegistration(() =>
            {
                foreach (var weak in ranges.ToList())
                {
                    var asposeRange = weak.Range;
                    bool isRemove = false;
                    var range = asposeRange;

                    /* If the range was within the deleted range, we need to remove it */
                    if (column > asposeRange.Left || column + numColumns - 1 < asposeRange.Right)
                    {
                        // Deleted range range encapsulates the declared range's start column, so we can safely shrink the declared range's width because it's still entirely relevant.
                        if (column >= asposeRange.Left && column <= asposeRange.Right)
                        {
                            // Worked example: columns 3-8 (6 columns), delete 2 columns at 3.
                            // finalColumn = 4, 2 columns intersect, and the range keeps 4 columns.
                            int finalColumn = column + numColumns - 1;
                            int numColumnsIntersected = Math.Min(finalColumn, asposeRange.Right) - column + 1;
                            int columnCount = range.ColumnCount - numColumnsIntersected;
                            if (columnCount <= 0)
                            {
                                isRemove = true;
                            }
                            else
                            {
                                range = Resize(range, numColumns: columnCount);
                            }
                        }
                        // As with row deletion, the new left edge is checked here before the
                        // offset.
                        if (column < asposeRange.Left)
                        {
                            int newLeft = asposeRange.Left - numColumns;
                            if (newLeft <= 0)
                            {
                                isRemove = true;
                            }
                            else
                            {
                                range = Offset(range, columnOffset: -numColumns);
                            }
                        }
                    }

                    // Update in-place.
                    asposeRange.Range = range.Range;

                    /* If the range falls outside the deleted range, we can safely remove it because they're no longer referrable cells */
                    if (isRemove)
                    {
                        WeakRanges.Remove(weak.Reference);
                    }
                }
            });
        }

        #endregion

        #region Low-level functions

        /// <summary>
        /// These wrappers return a new AsposeRange. The callers copy its Range back onto the
        /// tracked instance.
        /// </summary>
        private AsposeRange Resize(AsposeRange range, int? numRows = null, int? numColumns = null)
        {
            return range.Resize(numRows, numColumns);
        }

        private AsposeRange Offset(AsposeRange range, int? rowOffset = null, int? columnOffset = null)
        {
            return range.Offset(rowOffset, columnOffset);
        }

        #endregion

        #region Register Events

        private bool IsDisableRangeRegistration { get; set; }

        /// <summary>
        /// Registration is ignored while an event handler is running, see DisableRegistration.
        /// </summary>
        public void Register(AsposeRange range)
        {
            // This range is good if we haven't specifically intentionally disabled registration.
            if (!IsDisableRangeRegistration)
            {
                WeakRanges.Add(new WeakReference<AsposeRange>(range));
            }
        }

        private IEnumerable<WeakRangeEntry> GetRanges()
        {
            // Iterating a copy allows dead entries to be removed from WeakRanges during
            // enumeration. The method is lazy, so pruning happens only as it is enumerated.
            foreach (var weak in WeakRanges.ToList())
            {
                if (weak.TryGetTarget(out var range))
                {
                    // The entry holds a strong reference, which keeps the range alive while the
                    // handler uses it.
                    yield return new WeakRangeEntry(weak, range);
                }
                else
                {
                    WeakRanges.Remove(weak);
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Holds a combination of a cell range and an AsposeRange reference we used to instantiate it.
        /// </summary>
        public class WeakRangeEntry
        {
            #region Public properties

            /// <summary>
            /// The weak reference to the range, which we need in order to remove it from <see cref="WorkbookEvents.WeakRanges"/>.
            /// </summary>
            public WeakReference<AsposeRange> Reference { get; }

            /// <summary>
            /// A live reference to the range.
            /// </summary>
            public AsposeRange Range { get; }
            
            #endregion

            #region Constructors

            /// <summary>
            /// Instantiate a <see cref="WeakRangeEntry"/> with a <see cref="WeakReference"/> and a live <see cref="AsposeRange"/> reference.
            /// </summary>
            /// <param name="reference">The weak reference we may need in order to unregister the range.</param>
            /// <param name="range">The live range.</param>
            public WeakRangeEntry(WeakReference<AsposeRange> reference, AsposeRange range)
            {
                Reference = reference;
                Range = range;
            }

            #endregion
        }
    }
}
