/*
 * One-way WPF value converter, also usable directly as a markup extension, that turns a
 * QueryPresentationType into a short display label. Markup use always gets one shared instance.
 * Values of any other type pass through unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.Controls.Inspectors.DataInspector
{
    /// <summary>
    /// Presentation labels
    /// </summary>
    public class QueryPresentationTypeLabelConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Created on the first ProvideValue call and then reused for every later markup use.
        /// </summary>
        static QueryPresentationTypeLabelConverter _instance;

        public QueryPresentationTypeLabelConverter()
        {
            DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance ?? (_instance = new QueryPresentationTypeLabelConverter());
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast gives null for null or for anything that is not a boxed
            // QueryPresentationType. Such values are returned as given below.
            var presentation = value as QueryPresentationType?;
            if (presentation != null)
            {
                switch (presentation)
                {
                    case QueryPresentationType.Balance: return "Value";
                    case QueryPresentationType.ReportMatrix: return "Matrix";
                    case QueryPresentationType.ReportList: return "List";
                    case QueryPresentationType.ReportPivotTable: return "Pivot";
                    case QueryPresentationType.ReportSummary: return "Summary";
                    case QueryPresentationType.Text: return "Text";
                    case QueryPresentationType.Lookup: return "Lookup";
                    // Labels need not match member names: ChartBar, for example, shows as Column,
                    // and Balance shows as Value.
                    case QueryPresentationType.ChartBar: return "Column";
                    case QueryPresentationType.ChartLine: return "Line";
                    case QueryPresentationType.ChartArea: return "Area";
                    case QueryPresentationType.ChartPie: return "Pie";
                    case QueryPresentationType.ChartScatter: return "Scatter";
                    case QueryPresentationType.Cache: return "Cache";
                    // Any enum value without a case here throws rather than falling back to a
                    // label.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return value;
        }

        /// <summary>
        /// Only source-to-target binding is supported, so a two-way binding that writes back
        /// throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
