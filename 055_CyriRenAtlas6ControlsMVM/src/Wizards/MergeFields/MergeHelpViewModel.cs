/*
 * Design-time data for the merge help that illustrates inner and outer joins. Two fixed letter
 * columns are paired row by row, and each cell is marked selected or not according to a per-join
 * table.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.MergeFields
{
    public class MergeHelpViewModel : ViewModelBase
    {
        public LinkBuilderViewModel LinkBuilder { get; set; }

        public MergeHelpViewModel(LinkBuilderViewModel linkBuilder)
        {
            this.LinkBuilder = linkBuilder;
        }

        public static List<SampleRow> InnerJoinSample => CreateSample(isInner: true);
        public static List<SampleRow> OuterJoinSample => CreateSample(isInner: false);

        /// <summary>
        /// The help model is built here without a link builder.
        /// </summary>
        public static MergeHelpViewModel Sample => new MergeHelpViewModel(null);

        public static List<SampleRow> CreateSample(bool isInner)
        {
            // Both sources and both selection tables have eight entries, so rows and flags line up
            // one to one.
            var source1 = new[] { "A", "B", "C", "D", "E", "F", "G", "H" };
            var source2 = new[] { "A", "B", "D", "G", "K", "M", "S", "Z" };
            var innerSelections = new[] { new[] { true, true }, new[] { true, true }, new[] { false, true }, new[] { true, true }, new[] { false, false }, new[] { false, false }, new[] { true, false }, new[] { false, false } };
            // In the outer table every first-source cell is selected, while second-source cells
            // are selected only in the first four rows.
            var outerSelections = new[] { new[] { true, true }, new[] { true, true }, new[] { true, true }, new[] { true, true }, new[] { true, false }, new[] { true, false }, new[] { true, false }, new[] { true, false } };

            // Array.IndexOf returns the row's position in source1 and works only because the
            // source1 letters are distinct. For example, "C" at index 2 is paired with "D".
            var rows = source1.
                Select(row => new[] { row, source2[Array.IndexOf(source1, row)] }).
                Select(row => new SampleRow(row[0], row[1])).
                ToList();

            var selections = isInner ? innerSelections : outerSelections;

            // Zip pairs each row with its flag pair and would stop at the shorter sequence; here
            // both hold eight entries.
            foreach (var tuple in rows.Zip(selections, (row, sel) => new { row, sel }))
            {
                // The first flag sets the Source1 cell and the second flag sets the Source2 cell.
                tuple.row.Source1.IsSelected = tuple.sel[0];
                tuple.row.Source2.IsSelected = tuple.sel[1];
            }

            return rows;
        }
    }

    /// <summary>
    /// One help table row: one cell from each source.
    /// </summary>
    public class SampleRow
    {
        public SampleCell Source1 { get; set; }
        public SampleCell Source2 { get; set; }

        public SampleRow(string source1, string source2)
        {
            Source1 = new SampleCell(source1);
            Source2 = new SampleCell(source2);
        }
    }

    /// <summary>
    /// A displayed value and whether the join selects it.
    /// </summary>
    public class SampleCell
    {
        public string Value { get; set; }
        public bool IsSelected { get; set; }

        public SampleCell(string value)
        {
            Value = value;
        }
    }
}
