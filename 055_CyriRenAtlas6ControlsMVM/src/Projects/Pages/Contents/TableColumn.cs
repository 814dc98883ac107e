using System;
using System.Windows;
using System.Windows.Media;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using System.Diagnostics;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using System.Globalization;
using Telerik.Windows.Controls.GridView;
using System.Linq;
using GridViewLength = Telerik.Windows.Controls.GridViewLength;


namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    // we are Serializer using this guy, so let any property change happens without fussy!!!
    public class TableColumnViewModel : ViewModelNodeBase
    {
        public bool IsSparklineData { get; set; }

        private string _formatString;
        private bool _isSelected;
        private Aggregation _totalAggregation;
        private SortOrder _sortOrder = SortOrder.None;
        private TableColumnStyleViewModel _columnStyle;

        public TableColumnViewModel(string name, string label, Type dataType)
        {
            Name = name;
            Label = label;
            DataType = dataType;
            ColumnStyle = new TableColumnStyleViewModel();
        }

        public string Name { get; set; }
        public string Label { get; set; }
        public Type DataType { get; set; }
        public bool IsSelected { get { return _isSelected; } set { Set(() => IsSelected, ref _isSelected, value); } }
        public bool IsVisible { get; set; }
        
        public ReportColumn ColumnBinding
        {
            get; set;
        }

        /// <summary>
        /// Getter never returns null; an unset format reads as an empty string.
        /// </summary>
        public string FormatString
        {
            get
            {
                return _formatString ?? String.Empty;
            }
            set
            {                
                // UI will assign this string only when need to fire the message to update the table
                // So we can just ignore the invalid input and set the value directly.
                if (IsValidFormatString(value) && Set(() => FormatString, ref _formatString, value))
                {
                    Handle(new ContainerContentChanged(new TableColumnFormatChanged(this)));
                }
            }
        }

        [DebuggerStepThrough]
        private bool IsValidFormatString(string format)
        {
            object defaultValue;
            if (DataType == typeof(DateTime))
            {
                defaultValue = DateTime.Now;
            }
            else 
            {
                defaultValue = TypeUtil.GetDefaultValue(TypeUtil.DataType(DataType));
            }

            try
            {
                // A bare format such as "N2" is wrapped into "{0:N2}", while a full composite
                // format is used as given.
                format = format.Contains("{") ? format : "{0:" + format + "}";
                // A null format throws inside the try at Contains, so it counts as invalid and is
                // ignored.
                string.Format(format, defaultValue); 
                return true;
            }
            catch
            {
                return false;
            }

        }

        public TableColumn ToModel()
        {
            // DataType is saved as Type.ToString, and FromModel reads it back with Type.GetType,
            // which resolves only types it can find from that name. For others the result is null.
            return new TableColumn(Name, Label, DataType.ToString())
            {
                IsVisible = IsVisible,
                IsSparklineData = IsSparklineData,
                IsHyperlinkData = IsHyperlinkData,
                FormatString = FormatString,
                ColumnStyle = ColumnStyle.ToModel(),
                TotalAggregation = TotalAggregation,
                SortOrder = SortOrder,
                ColumnBinding = ColumnBinding
            };
        }

        public static TableColumnViewModel FromModel(TableColumn column)
        {
            return new TableColumnViewModel(column.Name, column.Label, Type.GetType(column.DataType))
            {
                IsVisible = column.IsVisible, 
                IsHyperlinkData = column.IsHyperlinkData,
                IsSparklineData = column.IsSparklineData, 
                FormatString = column.FormatString, 
                ColumnStyle = TableColumnStyleViewModel.FromModel(column.ColumnStyle),
                TotalAggregation = column.TotalAggregation,
                SortOrder = column.SortOrder,
                ColumnBinding = column.ColumnBinding
            };
        }

        public TableColumnStyleViewModel ColumnStyle
        {
            get { return _columnStyle; }
            // Each new style is linked to this column as its logical parent; null is stored
            // without linking.
            set 
            { 
                _columnStyle = value; 
                if (_columnStyle != null)
                {
                    NodeHelper.LinkLogicalParent(_columnStyle, this);
                }
            }
        }

        /// <summary>
        /// Used by the "Grand Total " for calculating the aggregation for this columns
        /// Leave it None, will let the GrandTotal as null 
        /// </summary>
        public Aggregation TotalAggregation
        {
            get { return _totalAggregation; }
            set
            {
                Set(() => TotalAggregation, ref _totalAggregation, value);
            }
        }

        /// <summary>
        /// Sort order after this column, for Pivot, it means sort by this column or it's total.
        /// For example, for a report, we set [Title, Price] as the output column and [Title, ASC],[Price, DESC], but it's unique only for UI as we remove duplicated columns, and only one will remain, which is [Title,ASC], but the generated filter looks like below (See Github:3302<Atlas5x>)
        /// <Atlas:OrderBy Expression="[Title] ASC, [Price] DESC" />
        /// Pivot doesn't have this issue, for the same SortOrder. Since the [Price] maps to the value column which still available for drag around.
        /// </summary>
        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set
            {
                Set(() => SortOrder, ref _sortOrder, value);
            }
        }

        public bool IsHyperlinkData { get; set; }
    }

    public class TableColumnStyleViewModel : ViewModelNodeBase
    {
        private System.Windows.Media.Color _background;
        private GridViewLength _width;

        public TableColumnStyleViewModel()
        {
            TextStyle = new TextStyleViewModel();
            SparklineStyle = new SparklineStyleViewModel();
        }

        public TextStyleViewModel TextStyle { get; set; }
        public System.Windows.Media.Color Background { get { return _background; } set { Set(() => Background, ref _background, value); } }

        public SparklineStyleViewModel SparklineStyle { get; set; }
        
        public TableColumnStyle ToModel()
        {
            // Width is written with the invariant culture so FromModel can parse it back the same
            // way on any locale.
            var model = new TableColumnStyle() { TextStyle = TextStyle.ToModel(), Background = Background.ToString(), Width = Width.ToString(CultureInfo.InvariantCulture) };
            SparklineStyle.BuildModel(model);
            return model;
        }

        public GridViewLength Width { get { return _width; } set { Set(() => Width, ref _width, value); } }

        /// <summary>
        /// Required for duplicating, deep cloning
        /// </summary>
        /// <returns></returns>
        public TableColumnStyleViewModel Clone()
        {
            // Going through the model gives a deep copy that shares no view-model objects with the
            // source.
            return FromModel(ToModel());
        }

        public static TableColumnStyleViewModel FromModel(TableColumnStyle style)
        {
            // what can we do if it's null? We just ignore the settings and keep our initilization value, things could be get ugly here
            if (style == null)
                return new TableColumnStyleViewModel();

            // A width that cannot be parsed is logged and falls back to Auto, so one bad value
            // does not stop the project from loading.
            GridViewLength width;
            try
            {
                var lengthObj = new GridViewLengthConverter().ConvertFromString(null, CultureInfo.InvariantCulture, style.Width);
                if (lengthObj != null)
                    width = (GridViewLength)lengthObj;
                else
                    width = GridViewLength.Auto;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(String.Format("Failed to parse column width: '{0}'", style.Width), ex, EventLogEntryType.Error);
                width = GridViewLength.Auto;
            }

            // Mantis: 2447, it could be null for project version before Atlas 5.3
            var background = Colors.Transparent;
            if (!string.IsNullOrEmpty(style.Background))
            {
                try
                {
                    var backgroundColor = ColorConverter.ConvertFromString(style.Background);
                    if (backgroundColor != null)
                        background = (System.Windows.Media.Color)backgroundColor;

                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(String.Format("Failed to parse column background colour: '{0}'", style.Background), ex, EventLogEntryType.Error);
                }
            }

            var result = new TableColumnStyleViewModel()
            {
                TextStyle = TextStyleViewModel.FromModel(style.TextStyle),
                Width = width,
                Background = background,
            };
            result.SparklineStyle.LoadModel(style);
            return result;
            
        }

    }
}
