/*
 * Pairs each ListViewMode with a display label and exposes the two supported modes as shared
 * static instances. Values lists them, and GetValue finds the instance matching a given mode.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class ListViewModeViewModel
    {
        public ListViewMode Value { get; set; }
        public string Label { get; set; }

        public ListViewModeViewModel(ListViewMode value, string label)
        {
            Value = value;
            Label = label;
        }

        /// <summary>
        /// Builds a new list on every read, holding the same two shared instances, with Details
        /// first.
        /// </summary>
        public static List<ListViewModeViewModel> Values
        {
            get
            {
                return new List<ListViewModeViewModel>
                    {
                        Details, Tumbnail
                    };
            }
        }

        public static ListViewModeViewModel GetValue(ListViewMode listViewMode)
        {
            // First throws InvalidOperationException if no listed instance has the given mode.
            return Values.First(r => r.Value.Equals(listViewMode));
        }

        public static ListViewModeViewModel Tumbnail = new ListViewModeViewModel(ListViewMode.Thumbnail, AtlasLabel.Instance.DesktopRibbonThumbnailButton);
        public static ListViewModeViewModel Details = new ListViewModeViewModel(ListViewMode.Details, AtlasLabel.Instance.DesktopRibbonDetailsButton);
    }
}
