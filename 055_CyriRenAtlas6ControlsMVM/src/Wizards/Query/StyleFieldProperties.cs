/*
 * Holds display settings for one output field: format, visibility, total options, lookup return
 * location, group totals and a nested chart style. Two setters update other properties: showing
 * the field marks WasVisible, and toggling IsMatrixTotalRow resets TotalAggregation. Duplicate
 * copies the scalar settings into a new instance.
 */
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;


namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class StyleFieldProperties : ViewModelBase
    {
        private string _format;
        private bool _isVisible = true;
        private bool _wasVisible = true;
        /// <summary>
        /// GroupTotals and ChartStyle are readonly and created with the instance, so they are never
        /// null and callers change their contents rather than replace them.
        /// </summary>
        private readonly ObservableCollection2<NewReportGroupTotal> _groupTotals = new ObservableCollection2<NewReportGroupTotal>();
        private Aggregation _totalAggregation = Aggregation.Custom;
        private bool _isMatrixTotalRow;
        private bool _isMatrixTotalColumn;
        private string _lookupReturnLocation;
        private bool _isShowGrandTotal;
        private readonly ChartFieldStyle _chartStyle = new ChartFieldStyle();

        public string Format
        {
            get { return _format; }
            set { Set(() => Format, ref _format, value); }
        }

        public ObservableCollection2<NewReportGroupTotal> GroupTotals
        {
            get {return _groupTotals; }
        }

        public Aggregation TotalAggregation
        {
            get { return _totalAggregation; }
            set { Set(() => TotalAggregation, ref _totalAggregation, value); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { 
                Set(() => IsVisible, ref _isVisible, value);
                // Only a true value touches WasVisible, so hiding the field leaves WasVisible
                // true; it starts true and this class never clears it.
                if (value == true)
                {
                    WasVisible = true;
                }
            }
        }

        public bool WasVisible
        {
            get { return _wasVisible; }
            set { Set(() => WasVisible, ref _wasVisible, value); }
        }

        public ChartFieldStyle ChartStyle
        {
            get { return _chartStyle; }
        }

        public bool IsMatrixTotalRow
        {
            get { return _isMatrixTotalRow; }
            set
            {
                // Runs only on a real change. Turning the total row on selects Sum and turning it
                // off returns to Custom. Assigning the same value again keeps any TotalAggregation
                // chosen in between.
                if(Set(() => IsMatrixTotalRow, ref _isMatrixTotalRow, value))
                {
                    if(value == true)
                    {
                        TotalAggregation = Aggregation.Sum;
                    }else
                    {
                        TotalAggregation = Aggregation.Custom;
                    }
                    
                }
            }
        }

        public bool IsMatrixTotalColumn
        {
            get { return _isMatrixTotalColumn; }
            set { Set(() => IsMatrixTotalColumn, ref _isMatrixTotalColumn, value);}
        }

        public bool IsShowGrandTotal
        {
            get { return _isShowGrandTotal; }
            set { Set(() => IsShowGrandTotal, ref _isShowGrandTotal, value); }
        }

        public string LookupReturnLocation
        {
            get { return _lookupReturnLocation; }
            set { Set(() => LookupReturnLocation, ref _lookupReturnLocation, value); }
        }

        public StyleFieldProperties Duplicate()
        {
            // Initializer order matters: IsMatrixTotalRow is assigned after TotalAggregation, so
            // when it is true the copy ends with Sum. Members not listed keep their initial
            // values, giving the copy an empty GroupTotals, its own ChartStyle, WasVisible true
            // and IsShowGrandTotal false.
            return new StyleFieldProperties
            {
                Format = Format,
                IsVisible = IsVisible,
                TotalAggregation = TotalAggregation,
                IsMatrixTotalRow = IsMatrixTotalRow,
                IsMatrixTotalColumn = IsMatrixTotalColumn,
                LookupReturnLocation = LookupReturnLocation
            };
        }
        
    }
}
