/*
 * Keeps the sort of PageList's default collection view in step with two bindable properties.
 * SortDirection and SortProperty both call UpdateSort, which clears the view's sort and adds one
 * rule built from their current values. ViewMode has no callback and only holds a value.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    /// <summary>
    /// Interaction logic for LoadedProjectContentView.xaml
    /// </summary>
    public partial class LoadedProjectContentView : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// No default value is given, so it starts at the enum's zero value, Ascending. The
        /// callback runs only once it changes from that.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection", typeof(ListSortDirection), typeof(LoadedProjectContentView),
            new PropertyMetadata(OnSortDirectionChanged));

        public static readonly DependencyProperty SortPropertyProperty =
            DependencyProperty.Register("SortProperty", typeof(SortPropertyItem), typeof(LoadedProjectContentView),
            new PropertyMetadata(OnSortPropertyChanged));
        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode", typeof(ViewBase), typeof(LoadedProjectContentView),
            new PropertyMetadata());
        #endregion
        #region Public Properties
        public ListSortDirection SortDirection
        {
            get { return (ListSortDirection)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        private static void OnSortDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as LoadedProjectContentView;
            view.UpdateSort();
        }

        public SortPropertyItem SortProperty
        {
            get { return (SortPropertyItem)GetValue(SortPropertyProperty); }
            set { SetValue(SortPropertyProperty, value); }
        }
        private static void OnSortPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as LoadedProjectContentView;
            view.UpdateSort();
        }
        /// <summary>
        /// Rebuilds instead of editing, so this code never leaves more than one sort description on
        /// the view. A null default view is skipped without error.
        /// </summary>
        private void UpdateSort()
        {
            var defaultView = CollectionViewSource.GetDefaultView(PageList.Items);
            if (defaultView != null)
            {
                defaultView.SortDescriptions.Clear();
                // A null SortProperty or an empty PropertyName leaves the pages unsorted. For
                // example, "Name" with Descending yields SortDescription("Name", Descending).
                if (SortProperty != null
                    && !string.IsNullOrEmpty(SortProperty.PropertyName))
                {
                    defaultView.SortDescriptions.Add(new SortDescription(
                    SortProperty.PropertyName, SortDirection));
                }
            }
        }
        public ViewBase ViewMode
        {
            get { return (ViewBase)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        #endregion
        public LoadedProjectContentView()
        {
            InitializeComponent();
        }
    }
}
