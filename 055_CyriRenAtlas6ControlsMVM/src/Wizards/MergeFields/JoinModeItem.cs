/*
 * Pairs each DataSourceJoinMode with a display title and description for the merge-fields wizard.
 * It keeps one shared instance per mode, lists them for a picker, and maps a mode back to its
 * instance.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.MergeFields
{
    public class JoinModeItem
    {
        public DataSourceJoinMode Join { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        public static readonly JoinModeItem Inner = new JoinModeItem() { Join = DataSourceJoinMode.Inner, Title = "Inner join", Description = "Display items where the value appears in both sources." };
        public static readonly JoinModeItem Outer = new JoinModeItem() { Join = DataSourceJoinMode.Outer, Title = "Outer join", Description = "Display all items from the first source, and any matching values from the second." };

        public static List<JoinModeItem> Values
        {
            get
            {
                // A new list is built on every read, but it holds the same two static instances
                // that GetItem returns, so reference comparisons between a list entry and a
                // looked-up item match.
                return new List<JoinModeItem> { Inner, Outer };
            }
        }

        public static JoinModeItem GetItem(DataSourceJoinMode join)
        {
            switch (join)
            {
                case DataSourceJoinMode.Inner:
                    return Inner;
                case DataSourceJoinMode.Outer:
                    return Outer;
                default:
                    // Any mode other than Inner or Outer throws, so a new enum value needs its own
                    // item and case here.
                    throw new System.NotSupportedException("Unsupported join mode: " + join);
            }
        }
    }
}
