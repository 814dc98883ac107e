/*
 * Keeps the grouping and sorting of ProjectsListView's default collection view in step with three
 * bindable properties. GroupByDescription replaces the grouping. SortDirection and SortProperty
 * both call UpdateListSort, which rebuilds the one sort rule from the current values of both.
 * Because each change clears and rebuilds instead of editing, this code never leaves more than one
 * group or sort description on the view. OnThumbnailListLoaded separately sorts the items of the
 * ItemsControl that raised it by IsThumbnail.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{            
    /// <summary>

    /// Interaction logic for AllProjectsContentView.xaml

    /// </summary>

    public partial class AllProjectsContentView : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// No default is given, so the property starts null, and changes run
        /// OnGroupByPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty GroupByDescriptionProperty =
            DependencyProperty.Register("GroupByDescription", typeof(PropertyGroupDescription), typeof(AllProjectsContentView),
            new PropertyMetadata(OnGroupByPropertyChanged));
       public static readonly DependencyProperty ViewModeProperty =
           DependencyProperty.Register("ViewMode", typeof(ViewBase), typeof(AllProjectsContentView),
           new PropertyMetadata());

        /// <summary>
        /// Defaults to Ascending. Both this and SortProperty re-run UpdateListSort, so changing
        /// either one re-applies the sort using the other's current value.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection", typeof(ListSortDirection), typeof(AllProjectsContentView),
            new PropertyMetadata(ListSortDirection.Ascending, OnSortDirectionChanged));

        /// <summary>
        /// Only the PropertyName of the held SortPropertyItem is read, when the sort is rebuilt.
        /// </summary>
        public static readonly DependencyProperty SortPropertyProperty =
            DependencyProperty.Register("SortProperty", typeof(SortPropertyItem), typeof(AllProjectsContentView),
            new PropertyMetadata(OnSortPropertyChanged));
        #endregion
        #region Public Properties

        public PropertyGroupDescription GroupByDescription
        {
            get { return (PropertyGroupDescription)GetValue(GroupByDescriptionProperty); }
            set { SetValue(GroupByDescriptionProperty, value); }
        }
        private static void OnGroupByPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as AllProjectsContentView;
            // remove the existing one
            var defaultView = CollectionViewSource.GetDefaultView(view.ProjectsListView.Items);
            defaultView.GroupDescriptions.Clear();
            // A null new value leaves the view ungrouped, since the old grouping was already
            // cleared. Subclasses such as GroupProjectByDeviceType pass this cast, so their
            // GroupNameFromItem decides the groups.
            var newValue = e.NewValue as PropertyGroupDescription;
            if (newValue != null)
            {
                defaultView.GroupDescriptions.Add(newValue);
            }
        }
        public ViewBase ViewMode
        {
            get { return (ViewBase)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        public ListSortDirection SortDirection
        {
            get { return (ListSortDirection)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }
        private static void OnSortDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as AllProjectsContentView;
            view.UpdateListSort();
        }



        public SortPropertyItem SortProperty
        {
            get { return (SortPropertyItem)GetValue(SortPropertyProperty); }
            set { SetValue(SortPropertyProperty, value); }
        }
        private static void OnSortPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as AllProjectsContentView;
            view.UpdateListSort();
        } 
        #endregion

        public AllProjectsContentView()
        {
            InitializeComponent();
        }
        #region Private Methods
        /// <summary>
        /// With SortProperty.PropertyName "Name" and SortDirection Descending, the view ends with
        /// exactly one SortDescription("Name", Descending). A null SortProperty or an empty name
        /// leaves it unsorted.
        /// </summary>
        private void UpdateListSort()
        {
            var defaultView = CollectionViewSource.GetDefaultView(ProjectsListView.Items);
            defaultView.SortDescriptions.Clear();
            var propItem = SortProperty;
            if (propItem != null && !string.IsNullOrEmpty(propItem.PropertyName))
            {
                defaultView.SortDescriptions.Add(new SortDescription(propItem.PropertyName, SortDirection));
            }
        }

        /// <summary>
        /// Replaces any sort on the sender's items with IsThumbnail ascending. For a bool, false
        /// sorts before true, so items whose IsThumbnail is false come first.
        /// </summary>
        private void OnThumbnailListLoaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ItemsControl;
            listView.Items.SortDescriptions.Clear();
            listView.Items.SortDescriptions.Add(new SortDescription("IsThumbnail", ListSortDirection.Ascending));
        }
        #endregion
    }
    /// <summary>
    /// A null or empty PropertyName turns sorting off in both UpdateListSort and
    /// LoadedProjectContentView.UpdateSort.
    /// </summary>
    public class SortPropertyItem
    {
        public string PropertyName { get; set; }
    }
}
