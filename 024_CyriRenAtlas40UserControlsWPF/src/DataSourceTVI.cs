/*
 * A tree item that stands for one DataSource, with saved queries and caches as its children.
 * Callers collect child items through the Add and Clear methods, then call BuildChildren.
 * BuildChildren rebuilds Items from those lists, picks the item's icon, flags default queries, and
 * can group queries under one folder per QueryType, keeping the folders across rebuilds.
 * NodeCreate builds the header: a checkbox, an icon, the label, and the system name, whose
 * visibility follows the parent's IsShowSystemName.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// A control for displaying Data Sources
    /// </summary>
	public partial class DataSourceTVI : TreeViewItem, IAtlasCheckableTreeViewItem, INotifyPropertyChanged
	{
		private DataSource _dataSource;
        private bool _isJournalLines = false;
        private static string IMAGE_JOURNAL_HEADER = "SumRow_ReportSummary";
        private static string IMAGE_JOURNAL_LINES = "SumRow_ReportCrosstab.ico";

		/// <summary>
		/// The data source for this Data Source Tree View item.
		/// </summary>
		public DataSource DataSource
		{
			get { return _dataSource; }
			set { _dataSource = value; }
		}

	    /// <summary>
	    /// Child items gathered by the caller. BuildChildren only reads these lists, so they must
	    /// be filled before it is called.
	    /// </summary>
	    private List<QueryTVI> _savedQueries = new List<QueryTVI>();
	    private List<CacheTVI> _caches = new List<CacheTVI>();
	    public void AddSavedQuery(QueryTVI query)
	    {
	        _savedQueries.Add(query);
	    }

	    public void ClearSavedQueries()
	    {
	        _savedQueries.Clear();
	    }

        public void AddCache(CacheTVI cache)
	    {
	        _caches.Add(cache);
	    }

        public void ClearCaches()
        {
            _caches.Clear();
        }

        /// <summary>
        /// One folder per query type, kept between BuildChildren calls so that regrouping reuses
        /// the same folder items.
        /// </summary>
        private Dictionary<QueryType, TreeViewItem> _savedQueriesGroup = new Dictionary<QueryType, TreeViewItem>();

	    public void BuildChildren(bool isGroupQueries, bool isLastEdit, AtlasSavedQuery defaultSavedQuery,
            AtlasSavedQuery defaultDrillDownQuery, List<AtlasSavedQuery> defaultEDTDrillDownQuery)
		{
		    // A disabled item returns without touching Items or its icon, so its previous children
		    // stay in place.
		    if (!IsEnabled)
		        return;

			// Remove any existing
			Items.Clear();
            // Caches are always added first, before any saved queries or folders.
            foreach(TreeViewItem cacheTVI in _caches)
                AtlasUserControlHelper.AddTreeNodeToBranch(Items, cacheTVI);

            // The last-edit icon takes priority. Otherwise the icon shows whether the item has any
            // saved queries.
            if (isLastEdit)
            {
                AtlasUserControlHelper.ChangeIcon(this, AtlasUserContentControlDataSource.IMAGE_DATASOURCE_LASTEDIT);
            } else if (_savedQueries.Count == 0) // Change as per indicator
                AtlasUserControlHelper.ChangeIcon(this, AtlasUserContentControlDataSource.IMAGE_DATASOURCE_LEAF);
            else
                AtlasUserControlHelper.ChangeIcon(this, AtlasUserContentControlDataSource.IMAGE_DATASOURCE_SAVEDQUERY);

            if (isGroupQueries)
            {
                // The reused folders are emptied here so that queries from an earlier call are not
                // listed twice.
                foreach(TreeViewItem tvi in _savedQueriesGroup.Values)
                    tvi.Items.Clear();
            }
			// Add any saved queries
            foreach (QueryTVI queryTvi in _savedQueries)
            {
                // Only SavedQueryTVI children carry default flags. Other query items are placed
                // without them.
                if (queryTvi is SavedQueryTVI)
                {
                    SavedQueryTVI SQTvi = (SavedQueryTVI)queryTvi;
                    SQTvi.IsDefaultSavedQuery = SQTvi.IsEqual(defaultSavedQuery);
                    SQTvi.IsDrillDownDefaultQuery = SQTvi.IsEqual(defaultDrillDownQuery);

                    bool isEDTDrilldownDefault = false;
                    // A matched entry is removed from the caller's list, so each default marks
                    // only one saved query and the list is changed for later data sources.
                    // Example: for [Q1] and two saved queries equal to Q1, only the first is
                    // flagged. The break is needed because the list was just modified.
                    foreach (AtlasSavedQuery edtDefaultQuery in defaultEDTDrillDownQuery)
                    {
                        if (SQTvi.SavedQueryInfo.IsEqual(edtDefaultQuery))
                        {
                            isEDTDrilldownDefault = true;
                            defaultEDTDrillDownQuery.Remove(edtDefaultQuery);
                            break;
                        }
                    }

                    SQTvi.IsEDTDefaultQuery = isEDTDrilldownDefault;

                }
                if (isGroupQueries)
                {
                    // A folder created during this call is attached at once. Folders that already
                    // existed are attached only by the loop at the end.
                    if (!_savedQueriesGroup.ContainsKey(queryTvi.QueryType))
                    {
                        string label = ClientHelper.GetQueryTypeLabel(queryTvi.QueryType);
                        string icon = "bluefolderopen";
                        TreeViewItem folder = AtlasUserControlHelper.TreeViewItem(icon, label);                        
                        _savedQueriesGroup.Add(queryTvi.QueryType, folder);
                        AtlasUserControlHelper.AddTreeNodeToBranch(Items, _savedQueriesGroup[queryTvi.QueryType]);
                    }
                    AtlasUserControlHelper.AddTreeNodeToBranch(_savedQueriesGroup[queryTvi.QueryType].Items, queryTvi);                
                }
                else
                {
                    AtlasUserControlHelper.AddTreeNodeToBranch(Items, queryTvi);
                }

            }
            if (isGroupQueries)
            {
                foreach (TreeViewItem tvi in _savedQueriesGroup.Values)
                {
                    // Folders that received no queries in this call are not attached.
                    if(tvi.Items.Count > 0)
                        AtlasUserControlHelper.AddTreeNodeToBranch(Items, tvi);
                }
            }
		}

        
        public class JournalIconConverter : System.Windows.Data.IValueConverter
        {

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // True gives Visible and false gives Collapsed. The value must be a bool, or the
                // cast throws.
                bool isJournalLines = (bool)value;
                return isJournalLines ? Visibility.Visible : Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        static JournalIconConverter _journalIconConverter = new JournalIconConverter();

        /// <summary>
        /// Create a Data Source Tree View Item for the given data source.
        /// </summary>
        /// <param name="ds">The dataSource of the item.</param>
        /// <param name="isCheckable">If the element can be checked</param>
        public DataSourceTVI(DataSource ds, bool isCheckable)
        {
            // IsCheckable is stored here, but NodeCreate uses its own isCheckable argument to
            // decide whether the checkbox is shown.
            DataSource = ds;
            IsCheckable = isCheckable;
        }

		/// <summary>
		/// Create a Data Source Tree View Item using the specified information.
		/// </summary>
		/// <param name="dataSource">The dataSource to create the item with.</param>
		/// <param name="image">the image to display</param>
		/// <param name="TreeViewItem_Checked"> The event handler for check events.</param>
		/// <param name="parent"> The parent control</param>
		/// <param name="isCheckable"> If the element can be checked</param>
		/// <returns>A Tree View Item for the given data source and image.</returns>
        public static DataSourceTVI NodeCreate(DataSource dataSource, string image, RoutedEventHandler TreeViewItem_Checked, AtlasUserContentControlDataSource parent, bool isCheckable)
		{
		    DataSourceTVI branch = new DataSourceTVI(dataSource, isCheckable);

            CheckBox chkBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
            // Both check and uncheck go to the same handler, which has to read the checkbox state
            // itself.
            chkBox.Checked += TreeViewItem_Checked;
            chkBox.Unchecked += TreeViewItem_Checked;
            // When hidden, the checkbox is still created, so the header grid always has four
            // elements.
            chkBox.Visibility = isCheckable ? Visibility.Visible : Visibility.Collapsed;


            System.Windows.Controls.Image icon = ClientUtility.IconGet(image);
            icon.Margin = AtlasUserControlHelper.TreeViewItemImageMargin;

            TextBlock label = new TextBlock { Margin = AtlasUserControlHelper.TreeViewItemLabelMargin, Padding = AtlasUserControlHelper.TreeViewItemLabelPadding, Text = dataSource.Label };
            TextBlock systemText = new TextBlock
                                       {
                                           Margin = AtlasUserControlHelper.TreeViewItemLabelMargin,
                                           Padding = AtlasUserControlHelper.TreeViewItemLabelPadding,
                                           FontStyle = FontStyles.Italic,
                                           Text = string.Format("({0})", dataSource.Name)
                                       };
            // The system name's visibility follows the parent's IsShowSystemName, so one parent
            // property shows or hides it on every item.
            var biding = new System.Windows.Data.Binding("IsShowSystemName");
            biding.Source = parent;
            biding.Converter = new BooleanToVisibility();
            systemText.SetBinding(TextBlock.VisibilityProperty,biding);
            Grid grid = AtlasUserControlHelper.CreateGridFromElements(new UIElement[] { chkBox, icon, label, systemText });
            branch.Header = grid;

            // Columns with the same SharedSizeGroup name share a width across all items inside a
            // shared-size scope, so checkboxes, icons, labels and names line up. Indexes 0 to 3
            // follow the order of the four elements passed in.
            grid.ColumnDefinitions[0].SharedSizeGroup = "dsCheckBox";
            grid.ColumnDefinitions[1].SharedSizeGroup = "dsIcon";
            grid.ColumnDefinitions[2].SharedSizeGroup = "dsLabel";
            grid.ColumnDefinitions[3].SharedSizeGroup = "dsName";
            return branch;
		}

		/// <summary>
		/// Set the Data Source Tree view item to be usable or not.
		/// </summary>
		/// <param name="usable"> true to be usable, false to be not usable.</param>
		public void SetUsable(bool usable)
		{
            
            // Switches between the leaf and disabled icons. A disabled item is then skipped by
            // BuildChildren.
            if (usable)
            {
                AtlasUserControlHelper.ChangeIcon(this, AtlasUserContentControlDataSource.IMAGE_DATASOURCE_LEAF);
                IsEnabled = true;                
            }
            else
            {
                AtlasUserControlHelper.ChangeIcon(this, AtlasUserContentControlDataSource.IMAGE_DATASOURCE_DISABLED);
                IsEnabled = false;
            }
		}

        
        public bool IsJournalLines
        {
            get { return _isJournalLines; }
            set { _isJournalLines = value;
            NotifyPropertyChanged("IsJournalLines");
            }
        }

        public bool IsEqual(TreeViewItem tvi)
        {
            // Data source names are compared case-sensitively here and in the DataSource overload.
            return tvi is DataSourceTVI && (tvi as DataSourceTVI).DataSource.Name == DataSource.Name;
        }

        public bool IsEqual(DataSource ds)
        {
            return ds.Name == DataSource.Name;
        }

        public bool IsEqual(string dsName)
        {
            // Unlike the other two overloads, this one ignores case: "Sales" matches "SALES" here,
            // but not through the DataSource overload.
            return dsName.Equals(DataSource.Name, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsCheckable { set; get; }

        #region "Not Required Events"

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        internal class BooleanToVisibility : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // False maps to Collapsed rather than Hidden, so the hidden system name takes no
                // space in the header grid.
                if ((bool)value)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
