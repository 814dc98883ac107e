/*
 * Matrix report layout: report properties, grouping levels, and side, value and top column lists.
 * Group totals of side and value columns can be brought back into line with Groups.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation
{
    public class NewMatrix : NewReportPresentationBase
    {
        public NewReportProperties Properties { get; } = new NewReportProperties();

        public ObservableCollection<NewReportGroup> Groups { get; } = new ObservableCollection<NewReportGroup>();

        public ObservableCollection<IOutputField> SideColumns { get; } = new ObservableCollection<IOutputField>();

        public ObservableCollection<IOutputField> ValueColumns { get; } = new ObservableCollection<IOutputField>();

        public ObservableCollection<IOutputField> TopColumns { get; } = new ObservableCollection<IOutputField>();

        public NewMatrix()
        {

        }

        /// <summary>
        /// Makes each side and value column's GroupTotals match Groups in order. A group's existing
        /// total is kept, matched by reference. A new group gets a hidden total, and totals for
        /// removed groups are dropped. For example, with groups [A, B] and totals [B shown, C], the
        /// result is [A hidden, B shown]. Top columns are not touched.
        /// </summary>
        public void RebuildColumnGroupTotals()
        {
            foreach (var column in SideColumns.Concat(ValueColumns))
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

                // The new list is built before clearing because building it reads the old entries.
                column.StyleProperties.GroupTotals.Clear();
                column.StyleProperties.GroupTotals.AddRange(newValues);
            }
        }
    }
}
