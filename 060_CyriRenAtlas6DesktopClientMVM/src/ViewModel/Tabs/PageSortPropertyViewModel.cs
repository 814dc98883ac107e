/*
 * Pairs a page sort option with its display label. Equality and the hash code use only Value, so
 * two instances with different labels but the same option compare equal, including in MvvmLight's
 * Set checks.
 */
using System;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs
{
    public class PageSortPropertyViewModel
    {
        public PageSortProperty Value { get; set; }

        public String Label { get; set; }

        public PageSortPropertyViewModel(PageSortProperty value, String label)
        {
            Value = value;
            Label = label;
        }

        public override int GetHashCode()
        {
            // The hash uses Value only, which matches Equals and keeps hash-based collections
            // consistent.
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Equal when obj is a view model with the same Value.
            var other = obj as PageSortPropertyViewModel;
            return other != null && other.Value.Equals(Value);
        }
    }
}
