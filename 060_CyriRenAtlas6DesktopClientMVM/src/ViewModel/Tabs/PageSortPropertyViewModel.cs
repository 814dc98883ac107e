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
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj.GetHashCode().Equals(GetHashCode());
        }
    }
}
