/*
 * Tabular report layout: report properties, a header toggle, output columns and grouping levels.
 * Each column's group totals can be rebuilt after Groups change.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation
{
    public class NewReport : NewReportPresentationBase
    {
        public NewReportProperties Properties { get; } = new NewReportProperties();

        private bool _isShowHeaders = false;
        /// <summary>
        /// The field starts false, but the constructor sets it true, so new reports show headers.
        /// </summary>
        public bool IsShowHeaders { get { return _isShowHeaders; } set { Set(() => IsShowHeaders, ref _isShowHeaders, value); } }

        public ObservableCollection2<IOutputField> OutputColumns { get; } = new ObservableCollection2<IOutputField>();

        public ObservableCollection<NewReportGroup> Groups { get; } = new ObservableCollection<NewReportGroup>();

        public NewReport()
        {
            // New reports start in portrait layout.
            Properties.Layout = ReportLayout.Portrait;
            IsShowHeaders = true;
        }

        /// <summary>
        /// Realigns every output column's GroupTotals with Groups, in Groups order. Existing totals
        /// are kept by group reference, new groups get hidden totals, and totals for removed groups
        /// are dropped.
        /// </summary>
        public void RebuildColumnGroupTotals()
        {
            foreach (var column in OutputColumns)
            {
                var newValues = new List<NewReportGroupTotal>();
                foreach (var group in Groups)
                {
                    var groupTotal = column.StyleProperties.GroupTotals.FirstOrDefault(g => g.Group == group);
                    if (groupTotal == null)
                    {
                        groupTotal = new NewReportGroupTotal(group, false);
                    }
                    newValues.Add(groupTotal);
                }

                column.StyleProperties.GroupTotals.Clear();
                column.StyleProperties.GroupTotals.AddRange(newValues);
            }
        }
    }
}
