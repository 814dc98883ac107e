/*
 * A DataGrid that formats with the current culture, re-raises column generation as a bubbling
 * routed event, and titles columns from a DataView's captions. Each generated column first goes to
 * the plain AutoGeneratingColumn handlers, including the constructor's forwarder that raises
 * AutoGeneratingColumn2. Only after that is its header replaced.
 */
using System;
using System.Windows.Controls;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Globalization;
using System.Windows.Markup;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.CommonClient.Common.Styles
{
    public class DataGridExt : DataGrid
    {
        public DataGridExt()
        {
            // WPF formats bindings as en-US unless Language is set, so this line makes dates and
            // numbers follow the user's culture.
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            // Forward AutoGeneratingColumn to our extended event args
            AutoGeneratingColumn += (sender, e) =>
            {
                // The wrapper holds the same args object, so ancestor handlers that change Column
                // or set Cancel affect the grid itself.
                var args = new GeneratingColumnEventArgs(e);
                args.RoutedEvent = AutoGeneratingColumn2Event;
                RaiseEvent(args);
            };
        }

        public static readonly RoutedEvent AutoGeneratingColumn2Event = EventManager.RegisterRoutedEvent("AutoGeneratingColumn2", RoutingStrategy.Bubble, typeof(EventHandler<GeneratingColumnEventArgs>), typeof(DataGridExt));
        public event EventHandler<GeneratingColumnEventArgs> AutoGeneratingColumn2
        {
            add { AddHandler(AutoGeneratingColumn2Event, value); }
            remove { RemoveHandler(AutoGeneratingColumn2Event, value); }
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(e);
            try
            {
                var dataView = ItemsSource as DataView;
                if (dataView != null)
                {
                    // A DataTable column's Caption defaults to its ColumnName. A name with no
                    // matching column returns null, and the resulting exception is logged rather
                    // than stopping column generation.
                    var column = dataView.Table.Columns[e.PropertyName];
                    e.Column.Header = column.Caption; 
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Unexpected exception while preprocessing auto generated columns", ex, EventLogEntryType.Error);
            }
        }
    }

    public class GeneratingColumnEventArgs : RoutedEventArgs
    {
        public GeneratingColumnEventArgs(DataGridAutoGeneratingColumnEventArgs e)
        {
            EventArgs = e;
        }

        public DataGridAutoGeneratingColumnEventArgs EventArgs { get; private set; }
    }
}
