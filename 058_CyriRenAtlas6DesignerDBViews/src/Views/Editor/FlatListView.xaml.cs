using System.Windows.Controls;
using CyriRen.Atlas6.Common.Interfaces;

namespace CyriRen.Atlas6.Designer.DB.Views.Views.Editor
{
    /// <summary>
    /// Flat, filterable list of the project's fields or labels (FlatListViewModel). Selection
    /// changes are handed to the view model, which opens the selected item's properties.
    /// </summary>
    public partial class FlatListView
    {
        public FlatListView()
        {
            InitializeComponent();
        }

        private void ItemsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var windowSupport = DataContext as IWindowSupport;
            if (windowSupport != null)
            {
                windowSupport.OnEvent(WindowEventsEnum.SelectionChanged, sender, e.AddedItems, e.RemovedItems);
            }
        }
    }
}
