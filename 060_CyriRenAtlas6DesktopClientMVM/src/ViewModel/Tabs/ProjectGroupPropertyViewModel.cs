/*
 * Pairs a project grouping option with its display label. Equality and the hash code depend only
 * on Value, so option instances with different labels but the same grouping compare equal.
 */
using System;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs
{
    public class ProjectGroupPropertyViewModel
    {
        public ProjectGroupProperty Value { get; set; }

        public String Label { get; set; }

        public ProjectGroupPropertyViewModel(ProjectGroupProperty value, String label)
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
            var other = obj as ProjectGroupPropertyViewModel;
            return other != null && other.Value.Equals(Value);
        }
    }
}
