using System;
using System.Globalization;
using System.Windows.Data;
using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    public class GroupProjectByDate:PropertyGroupDescription
    {
        public override object GroupNameFromItem(object item, int level,
            CultureInfo culture)
        {
            var pfvm =
                        item as MVM.ViewModel.ProjectFileViewModel;
            return GroupItem(pfvm.DateModified);

        }
        /// <summary>
        /// Times are dropped, so only calendar days are compared. The week start is today minus
        /// (DayOfWeek - FirstDayOfWeek + 7) % 7 days, so never after today. For example, with
        /// Sunday as the first day and today a Wednesday, it is the Sunday three days back. The 7
        /// days from it on are "This week" and the 7 days before it are "Last week".
        /// </summary>
        private static object GroupItem(DateTime dateTime)
        {
            var now = DateTime.Now;
            var d = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
            var n = new DateTime(now.Year, now.Month, now.Day);
            var fdow = n.Subtract(new TimeSpan(((int) n.DayOfWeek -
                (int) System.Globalization.CultureInfo.CurrentCulture.
                DateTimeFormat.FirstDayOfWeek + 7) % 7, 0, 0, 0));
            // Checked first, so today never falls into "This week".
            if (d.Equals(n))
            {
                return new DateGroupNode("Today");
            }
            if (d.Subtract(fdow).TotalDays >= 0 && d.Subtract(fdow).TotalDays < 7)
            {
                return new DateGroupNode("This week ");
            }
            if (d.Subtract(fdow).TotalDays >= -7 && d.Subtract(fdow).TotalDays < 0)
            {
                return new DateGroupNode("Last week ");
            }
            return new DateGroupNode("Older");
        }
    }
    /// <summary>
    /// Equality and hash come from Label only, so the new node created for each item still
    /// collapses into one group per label.
    /// </summary>
    public class DateGroupNode
    {
        public string Label { get; set; }
        public DateGroupNode(string label) { Label = label; }

        public override string ToString()
        {
            return Label;
        }
        public override int GetHashCode()
        {
            return Label.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return obj.GetHashCode().Equals(GetHashCode());
        }
    }
}
