/*
 * Pairs each ReportLayout value with a display label for binding, with equality based on the
 * layout value alone. Only the Tabular label comes from AtlasLabel; the other two labels are fixed
 * English strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class ReportLayoutViewModel
    {
        public ReportLayoutViewModel(ReportLayout value, string label)
        {
            Value = value;
            Label = label;
        }

        public ReportLayout Value { get; set; }
        public string Label { get; set; }

        public static ReportLayoutViewModel Tabular = new ReportLayoutViewModel(ReportLayout.Tabular, AtlasLabel.Instance.Tabular);
        public static ReportLayoutViewModel Compact = new ReportLayoutViewModel(ReportLayout.Compact, "Compact");
        public static ReportLayoutViewModel Sparklines = new ReportLayoutViewModel(ReportLayout.Sparklines, "Sparklines");


        public static List<ReportLayoutViewModel> Values
        {
            get
            {
                // A new list is built on each read, and the trailing ToList makes a second copy
                // holding the same shared instances.
                var result = new List<ReportLayoutViewModel>(new[]
                {
                    Tabular,
                    Compact,
                    Sparklines,
                }).ToList();


                return result;
            }
        }

        /// <summary>
        /// Two instances are equal when their layout values are equal, so equality follows the
        /// layout rather than the label.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Equal when obj is a view model with the same Value.
            var other = obj as ReportLayoutViewModel;
            return other != null && other.Value.Equals(Value);
        }

        public override string ToString()
        {
            // ToString gives the enum name rather than Label, so anything that displays the object
            // without a template shows the layout name.
            return Value.ToString();
        }

        public static ReportLayoutViewModel GetValue(ReportLayout reportType)
        {
            // Throws InvalidOperationException when the layout is not among Tabular, Compact and
            // Sparklines.
            return Values.First(val => val.Value.Equals(reportType));
        }
    }
}
