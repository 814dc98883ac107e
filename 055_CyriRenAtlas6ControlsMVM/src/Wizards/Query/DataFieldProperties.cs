/*
 * Holds per-field data settings for a query (aggregation, sort order, date rounding and an invert
 * flag), each raising change notification through Set, plus Duplicate to copy them.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class DataFieldProperties : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// These defaults apply to every new instance, including a copy before Duplicate assigns
        /// values: no sorting, Custom aggregation, rounding to Day.
        /// </summary>
        private SortOrder _sortOrder = SortOrder.None;
        private Aggregation _aggregation = Aggregation.Custom;
        private DataRoundingType _dateRounding = DataRoundingType.Day;

        #endregion

        #region Public Properties

        public Aggregation Aggregation
        {
            get { return _aggregation; }
            set { Set(() => Aggregation, ref _aggregation, value); }
        }

        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { Set(() => SortOrder, ref _sortOrder, value); }
        }

        public DataRoundingType DateRounding
        {
            get { return _dateRounding; }
            set { Set(() => DateRounding, ref _dateRounding, value); }
        }

        private bool _isInvert;
        public bool IsInvert
        {
            get { return _isInvert; }
            set { Set(() => IsInvert, ref _isInvert, value); }
        }

        #endregion

        #region Public Operations
        public DataFieldProperties Duplicate()
        {
            // Returns a separate instance with all four settings copied, so later changes to the
            // copy do not affect this one; values equal to the defaults raise no notification on
            // the copy.
            return new DataFieldProperties
            {
                Aggregation = this.Aggregation,
                SortOrder = SortOrder,
                DateRounding = DateRounding,
                IsInvert = IsInvert
            };
        }
        #endregion
    }
}
