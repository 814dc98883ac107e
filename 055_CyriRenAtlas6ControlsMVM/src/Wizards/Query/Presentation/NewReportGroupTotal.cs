/*
 * Whether a column shows a total for one report group; RebuildColumnGroupTotals in the report and
 * matrix keeps one per group.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation
{
    public class NewReportGroupTotal : ViewModelBase
    {
        private bool _isShowTotal = false;
        public bool IsShowTotal { get { return _isShowTotal; } set { Set(() => IsShowTotal, ref _isShowTotal, value); } }

        public NewReportGroup Group { get; set; }

        public NewReportGroupTotal(NewReportGroup reportGroup, bool isShowTotal)
        {
            Group = reportGroup;
            // Assigns the field directly, so construction raises no change notification.
            _isShowTotal = isShowTotal;
        }
    }
}
