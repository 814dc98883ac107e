/*
 * Wraps query enums (Aggregation, ColumnType, DataRoundingType) in view models that carry a
 * display label. Equality and hashing use only the wrapped value. Static instances are created
 * once and shared, and list properties group them into the choices offered for different column
 * kinds. The Aggregation and DataRoundingType converters map an enum to its shared view model and
 * back, each as one static markup-extension instance. DragMoveParameter2 carries the source and
 * target positions of a drag move.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonClient.Compiler;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.Query;

#endregion

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    /// <summary>
    /// The constructor is private, so the six static fields are the only instances, and GetValue
    /// always returns one of them.
    /// </summary>
    public class AggregationTypeViewModel
    {
        private AggregationTypeViewModel(Aggregation value, string label)
        {
            Value = value;
            Label = label;
        }

        /// <summary>
        /// Holds all six aggregations. GetValue searches this list, so a value missing from a
        /// narrower subset still resolves.
        /// </summary>
        private static List<AggregationTypeViewModel> AllAggregations
        {
            get
            {
                return new List<AggregationTypeViewModel>
                    {
                        None, Sum, Count, Average, Maximum, Minimum
                    };
            }
        }

        /// <summary>
        /// Offers None, Sum and Count, without Average, Maximum or Minimum. Every subset list
        /// reuses the shared instances, so comparisons by reference also hold.
        /// </summary>
        public static List<AggregationTypeViewModel> NonFormulaNumericAggregations
        {
            get
            {
                return new List<AggregationTypeViewModel>
                    {
                        None, Sum, Count
                    };
            }
        }

        /// <summary>
        /// Same as the non-formula list, plus Average.
        /// </summary>
        public static List<AggregationTypeViewModel> FormulaNumericAggregations
        {
            get
            {
                return new List<AggregationTypeViewModel>
                    {
                        None, Sum, Count, Average
                    };
            }
        }

        /// <summary>
        /// Same three choices as NonFormulaNumericAggregations, in a separate list.
        /// </summary>
        public static List<AggregationTypeViewModel> TotalAggregations
        {
            get
            {
            return new List<AggregationTypeViewModel>
                {
                    None, Sum, Count
                };
        }
        }

        /// <summary>
        /// Non-numeric columns can only be counted, or left unaggregated.
        /// </summary>
        public static List<AggregationTypeViewModel> NonNumericAggregations
        {
            get
            {
                return new List<AggregationTypeViewModel>
                    {
                        None, Count
                    };
            }

        }

        /// <summary>
        /// Static initializers run once, so each label is read from AtlasLabel.Instance when the
        /// type is first used. A later label change shows only if Label is set again.
        /// </summary>
        public static AggregationTypeViewModel None = new AggregationTypeViewModel(Aggregation.None,
                                                                                    AtlasLabel.Instance.None);

        public static AggregationTypeViewModel Average = new AggregationTypeViewModel(Aggregation.Average,
                                                                                       AtlasLabel.Instance.Average);

        public static AggregationTypeViewModel Count = new AggregationTypeViewModel(Aggregation.Count,
                                                                                     AtlasLabel.Instance.Count);

        public static AggregationTypeViewModel Maximum = new AggregationTypeViewModel(Aggregation.Maximum,
                                                                                       AtlasLabel.Instance.Maximum);

        public static AggregationTypeViewModel Minimum = new AggregationTypeViewModel(Aggregation.Minimum,
                                                                                       AtlasLabel.Instance.Minimum);

        public static AggregationTypeViewModel Sum = new AggregationTypeViewModel(Aggregation.Sum,
                                                                                   AtlasLabel.Instance.Sum);

        /// <summary>
        /// Get-only, so the hash used by Equals and GetHashCode cannot change after construction.
        /// </summary>
        public Aggregation Value { get; }
        public string Label { get; set; }

        public override int GetHashCode()
        {
            return (Value.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            // Equal when obj is a view model with the same Value.
            var other = obj as AggregationTypeViewModel;
            return other != null && other.Value.Equals(Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Throws InvalidOperationException for an Aggregation value outside the six defined
        /// instances.
        /// </summary>
        public static AggregationTypeViewModel GetValue(Aggregation aggretation)
        {
            return AllAggregations.First(val => val.Value.Equals(aggretation));
        }
    }

    /// <summary>
    /// The attribute only declares the source and target types for tools and does not affect
    /// conversion.
    /// </summary>
    [ValueConversion(typeof (Aggregation), typeof (AggregationTypeViewModel))]
    public class AggregationViewModelConverter : MarkupExtension, IValueConverter
    {
        private static AggregationViewModelConverter _instance;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is Aggregation)
            {
                return AggregationTypeViewModel.GetValue((Aggregation) value);
            }
            // Input that is not an Aggregation, null included, converts to null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (value is AggregationTypeViewModel)
            {
                return (value as AggregationTypeViewModel).Value;
            }
            // Null or any other input falls back to Aggregation.None.
            return Aggregation.None;
        }

        #endregion

        #region MarkupExtension members

        /// <summary>
        /// The same converter object is returned to every markup use after the first.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new AggregationViewModelConverter());
        }

        #endregion
    }

    

    /// <summary>
    /// Unlike the aggregation type, this class has a public constructor, so other instances may
    /// exist. They still equal the shared one with the same Value.
    /// </summary>
    public class ColumnTypeViewModel
    {

        public ColumnTypeViewModel(ColumnType value,string label)
        {
            Value = value;
            Label = label;
        }

        /// <summary>
        /// Reads the private static instances declared below. These are already initialized by the
        /// time the property runs, because field initializers finish before any static member is
        /// used.
        /// </summary>
        public static List<ColumnTypeViewModel> Values
        {
            get
            {
                return new List<ColumnTypeViewModel>()
                    {
                        AxField, CalculatedField, ManagedColumn, Rank,RunningBalance,Percentage
                    };
            }
        }

        public ColumnType Value { get; set; }
        public string Label { get; set; }

        public override int GetHashCode()
        {
            return (Value.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            // Equal when obj is a view model with the same Value.
            var other = obj as ColumnTypeViewModel;
            return other != null && other.Value.Equals(Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Throws InvalidOperationException for a ColumnType not among the six listed in Values.
        /// </summary>
        public static ColumnTypeViewModel GetValue(ColumnType colType)
        {
            return Values.First(val => val.Value.Equals(colType));
        }

        /// <summary>
        /// The labels for AxField, ManagedColumn and RunningBalance are fixed text, while the other
        /// three come from AtlasLabel.Instance.
        /// </summary>
        private static ColumnTypeViewModel AxField = new ColumnTypeViewModel(ColumnType.AXField, "Ax Field");
        private static ColumnTypeViewModel CalculatedField = new ColumnTypeViewModel(ColumnType.CalculatedField, AtlasLabel.Instance.CalculationExpression);
        private static ColumnTypeViewModel ManagedColumn = new ColumnTypeViewModel(ColumnType.ManagedColumn, "Managed Column");
        private static ColumnTypeViewModel Rank = new ColumnTypeViewModel(ColumnType.Rank, AtlasLabel.Instance.Rank);
        private static ColumnTypeViewModel RunningBalance = new ColumnTypeViewModel(ColumnType.RunningBalance, "Managed RunningBalance");
        private static ColumnTypeViewModel Percentage = new ColumnTypeViewModel(ColumnType.Percentage, AtlasLabel.Instance.PercentageOn);
    }
   
    public class DataRoundingTypeViewModel
    {
        /// <summary>
        /// Each label is read from AtlasLabel.Instance once, when the type is first used.
        /// </summary>
        public static DataRoundingTypeViewModel None = new DataRoundingTypeViewModel(DataRoundingType.None,AtlasLabel.Instance.None);
        public static DataRoundingTypeViewModel Day = new DataRoundingTypeViewModel(DataRoundingType.Day,AtlasLabel.Instance.Day);
        public static DataRoundingTypeViewModel LedgerPeriod = new DataRoundingTypeViewModel(DataRoundingType.LedgerPeriod,AtlasLabel.Instance.LedgerPeriod);
        public static DataRoundingTypeViewModel Month = new DataRoundingTypeViewModel(DataRoundingType.Month,AtlasLabel.Instance.Month);
        public static DataRoundingTypeViewModel Quarter = new DataRoundingTypeViewModel(DataRoundingType.Quarter,AtlasLabel.Instance.Quarter);
        public static DataRoundingTypeViewModel Week = new DataRoundingTypeViewModel(DataRoundingType.Week,AtlasLabel.Instance.Week);
        public static DataRoundingTypeViewModel Year = new DataRoundingTypeViewModel(DataRoundingType.Year,AtlasLabel.Instance.Year);

        public DataRoundingTypeViewModel(DataRoundingType vlaue,string label)
        {
            this.Value = vlaue;
            this.Label = label;
        }

        /// <summary>
        /// Lists all seven rounding choices, in the order a selector would show them.
        /// </summary>
        public static List<DataRoundingTypeViewModel> Values
        {
            get
            {
                return new List<DataRoundingTypeViewModel>
                    {
                        None,Day,LedgerPeriod, Month, Quarter,Week, Year 
                    };
            }
        }

        /// <summary>
        /// Leaves out Day and LedgerPeriod. Week is placed before Month here, unlike the order in
        /// Values.
        /// </summary>
        public static List<DataRoundingTypeViewModel> DateRoundingValues
        {
            get
            {
                return new List<DataRoundingTypeViewModel>
                    {
                        None, Week, Month, Quarter, Year 
                    };
            }
        }

        public DataRoundingType Value { get; set; }
        public string Label { get; set; }

        public override int GetHashCode()
        {
            return (Value.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            // Equal when obj is a view model with the same Value.
            var other = obj as DataRoundingTypeViewModel;
            return other != null && other.Value.Equals(Value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Searches the full Values list, so Day and LedgerPeriod resolve even though
        /// DateRoundingValues omits them. Any other value throws InvalidOperationException.
        /// </summary>
        public static DataRoundingTypeViewModel GetValue(DataRoundingType dataRounding)
        {
            return Values.First(val => val.Value.Equals(dataRounding));
        }
    }

    public class DataRoundingTypeViewModelConverter : MarkupExtension, IValueConverter
    {
        private static DataRoundingTypeViewModelConverter _instance;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is DataRoundingType)
            {
                return DataRoundingTypeViewModel.GetValue((DataRoundingType) value);
            }
            // Null or any non-DataRoundingType input gives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (value is DataRoundingTypeViewModel)
            {
                return (value as DataRoundingTypeViewModel).Value;
            }
            // A value that is not a view model is written back as DataRoundingType.None.
            return DataRoundingType.None;
        }

        #endregion

        #region MarkupExtension members

        /// <summary>
        /// The first use creates one shared converter, and every later use reuses it.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new DataRoundingTypeViewModelConverter());
        }

        #endregion
    }
    /// <summary>
    /// Describes a drag that moves an item from position From to position To on a named channel. It
    /// also holds both data contexts so a handler can reach the source and the target.
    /// </summary>
    public class DragMoveParameter2
    {
        public int From { get; set; }
        public int To { get; set; }
        public string DragChannel { get; set; }
        public object DragSourceDataContext { get; set; }
        public object DropTargetDataContext { get; set; }

        /// <summary>
        /// For example, From 2, DragChannel "cols" and To 5 give "2 (cols) =&gt; 5".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1}) => {2}", From, DragChannel, To);
        }
    }
}
