/*
 * Pairs a project sort option with its display label. Equality and the hash code depend only on
 * Value, so a newly built option equals an existing list entry with the same sort key.
 */
using System;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs
{
    public class ProjectSortPropertyViewModel
    {
        public ProjectSortProperty Value { get; set; }

        public String Label { get; set; }

        public ProjectSortPropertyViewModel(ProjectSortProperty value, String label)
        {
            Value = value;
            Label = label;
        }

        public override int GetHashCode()
        {
            // The hash depends only on Value, matching Equals.
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Equal when obj is a view model with the same Value.
            var other = obj as ProjectSortPropertyViewModel;
            return other != null && other.Value.Equals(Value);
        }
    }
}
