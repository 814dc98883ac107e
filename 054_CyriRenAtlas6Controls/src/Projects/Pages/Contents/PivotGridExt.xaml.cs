/*
 * Hosts a pivot grid bound to a local data source and turns its bindable properties into grid
 * settings. The constructor finds the LocalDataProvider resource and gives it a flat field list.
 * Setting PivotFields rebuilds the row, column and aggregate descriptions from view-model columns
 * inside one deferred refresh, and each grouping column becomes a FormatPropertyGroupDescription.
 * ReportLayout switches the grid between tabular and outline vertical layout. The grand-total
 * properties are plain bindable flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using Telerik.Pivot.Core;
using Telerik.Pivot.Core.Fields;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using SortOrder = CyriRen.Atlas6.Common.PCL.SortOrder;

namespace CyriRen.Atlas6.Controls.Projects.Pages.Contents
{
    public partial class PivotGridExt : UserControl
    {
        public PivotGridExt()
        {
            InitializeComponent();

            // The provider must be declared as a resource named LocalDataProvider within
            // RootGrid's lookup scope, or construction fails.
            DataProvider = RootGrid.TryFindResource("LocalDataProvider") as LocalDataSourceProvider;
            if (DataProvider == null) throw new Exception("Expected resource (LocalDataProvider), but was null");


            (DataProvider).FieldDescriptionsProvider = new FlatFieldDescriptionsProvider();
        }

        public ReportLayout ReportLayout
        {
            get { return (ReportLayout)GetValue(ReportLayoutProperty); }
            set { SetValue(ReportLayoutProperty, value); }
        }

        /// <summary>
        /// Defaults to Outline. The callback runs only when the value changes, so assigning Outline
        /// to a fresh control does not touch the grid's layout.
        /// </summary>
        public static readonly DependencyProperty ReportLayoutProperty =
          DependencyProperty.Register("ReportLayout", typeof(ReportLayout), typeof(PivotGridExt), new PropertyMetadata(ReportLayout.Outline, (sender, e) => ((PivotGridExt)sender).OnReportLayoutPropertyChanged(sender, e)));

        private void OnReportLayoutPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Values other than Tabular and Outline leave VerticalLayout as it was.
            switch (ReportLayout)
            {
                case ReportLayout.Tabular:
                    PivotGrid.VerticalLayout = PivotLayoutType.Tabular;
                    break;

                case ReportLayout.Outline:
                    PivotGrid.VerticalLayout = PivotLayoutType.Outline;
                    break;
            }
        }

        public PivotFields PivotFields
        {
            get { return (PivotFields)GetValue(PivotFieldsProperty); }
            set { SetValue(PivotFieldsProperty, value); }
        }

        public static readonly DependencyProperty PivotFieldsProperty = DependencyProperty.Register("PivotFields", typeof(PivotFields), typeof(PivotGridExt), new PropertyMetadata((sender, e) => ((PivotGridExt)sender).OnPivotFieldsChanged(sender, e)));

        /// <summary>
        /// Set while the descriptions are being rebuilt, so a PivotFields change that arrives
        /// during that time is ignored.
        /// </summary>
        private bool _isBuildingPivotFields;

        private LocalDataSourceProvider DataProvider { get; set; }

        private void OnPivotFieldsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (_isBuildingPivotFields) return;

            _isBuildingPivotFields = true;

            var dataProvider = PivotGrid.DataProvider;

            var pivotFields = e.NewValue as PivotFields;
            // Uses the grid's own DataProvider, which must be a LocalDataSourceProvider or the
            // cast throws.
            var localDataSourceProvider = ((LocalDataSourceProvider)dataProvider);

            // Setting PivotFields to null leaves the current descriptions in place rather than
            // clearing them.
            if (pivotFields != null)
            {
                // Deferring lets the provider recalculate once, when the block is disposed,
                // instead of after every clear and add.
                using (dataProvider.DeferRefresh())
                {
                    // All three collections are cleared first, so the grid shows exactly the new
                    // field set with nothing left from the previous one.
                    localDataSourceProvider.RowGroupDescriptions.Clear();
                    localDataSourceProvider.ColumnGroupDescriptions.Clear();
                    localDataSourceProvider.AggregateDescriptions.Clear();

                    foreach (var col in pivotFields.RowGroupDescriptions)
                        localDataSourceProvider.RowGroupDescriptions.Add(CreatePropertyDescription(col));
                    
                    foreach (var col in pivotFields.ColumnGroupDescriptions)
                        localDataSourceProvider.ColumnGroupDescriptions.Add(CreatePropertyDescription(col));
                    
                    foreach (var col in pivotFields.AggregateDescriptions)
                    {
                        var aggregateDescription = new PropertyAggregateDescription { PropertyName = col.Name };
                        // Without a format string, the aggregate keeps the library's default
                        // formatting.
                        if (!string.IsNullOrEmpty(col.FormatString)) aggregateDescription.StringFormat = col.FormatString;
                        localDataSourceProvider.AggregateDescriptions.Add(aggregateDescription);
                    }
                }
            }

            _isBuildingPivotFields = false;
        }

        /// <summary>
        /// Maps a column to a grouping description and translates the application's sort order into
        /// the pivot library's. A sort value not listed below throws.
        /// </summary>
        private static PropertyGroupDescriptionBase CreatePropertyDescription(TableColumnViewModel col)
        {
            var result = new FormatPropertyGroupDescription { PropertyName = col.Name };
            switch (col.SortOrder)
            {
                case SortOrder.None:
                    result.SortOrder = Telerik.Pivot.Core.SortOrder.None;
                    break;

                case SortOrder.Ascending:
                    result.SortOrder = Telerik.Pivot.Core.SortOrder.Ascending;
                    break;

                case SortOrder.Descending:
                    result.SortOrder = Telerik.Pivot.Core.SortOrder.Descending;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // When FormatString is empty, StringFormat stays null here, so FormatObject falls back
            // to "{0}" and shows the value's plain ToString.
            if (!string.IsNullOrEmpty(col.FormatString))
                result.StringFormat = col.FormatString;

            return result;
        }


        public bool ShowGrandTotalRow
        {
            get { return (bool)GetValue(ShowGrandTotalRowProperty); }
            set { SetValue(ShowGrandTotalRowProperty, value); }
        }

        /// <summary>
        /// Both grand-total flags default to true and have no change callback, so this class does
        /// not itself react when they change.
        /// </summary>
        public static readonly DependencyProperty ShowGrandTotalRowProperty =
          DependencyProperty.Register("ShowGrandTotalRow", typeof(bool), typeof(PivotGridExt), new PropertyMetadata(true));

        public bool ShowGrandTotalColumns
        {
            get { return (bool)GetValue(ShowGrandTotalColumnsProperty); }
            set { SetValue(ShowGrandTotalColumnsProperty, value); }
        }

        public static readonly DependencyProperty ShowGrandTotalColumnsProperty =
          DependencyProperty.Register("ShowGrandTotalColumns", typeof(bool), typeof(PivotGridExt), new PropertyMetadata(true));
    }
}
