/*
 * Hosts a lookup grid for a dataview and connects its search box, buttons and multi-select
 * checkbox to a LookupRuntimeModel. The constructor builds the grid builder, the single- and
 * multi-selection helpers and the model, then binds the grid to the model. Typing in the filter
 * box is debounced by a one-shot 500 ms timer, and the filter is applied on the UI thread. When
 * the model raises UpdateQuery, the chosen value is passed back through the owning
 * AtlasUserControlDataviewLookup's InsertLookupValue. Assigning Query clears the filter text
 * before handing the new query to the model.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    /// <summary>
    /// Interaction logic for AtlasUserContentControlLookup
    /// </summary>
    public partial class AtlasUserContentControlLookupDataview : AtlasUserContentControlBase, IAtlasContentControlDataview
    {
        public static string STR_APPLY_ID = "@LBL109";
        public static string STR_MULTI_SELECTION_ID = "@LBL396";
        public static string STR_SELECT_ALL_ID = "@LBL132";
        public static string STR_REFRESH_ID = "@LBL220";

        public static string STR_APPLY;
        public static string STR_MULTI_SELECTION;
        public static string STR_SELECT_ALL;
        public static string STR_REFRESH;

        /// <summary>
        /// Fetches all four button labels in one GetLabels call and keeps them in the static
        /// strings. Each indexer lookup throws KeyNotFoundException if the returned dictionary
        /// lacks that ID.
        /// </summary>
        static AtlasUserContentControlLookupDataview()
        {
            Dictionary<string,string> labels = AtlasLabelResource.GetLabels(new List<string>() { STR_APPLY_ID, STR_MULTI_SELECTION_ID, STR_SELECT_ALL_ID, STR_REFRESH_ID });
            STR_APPLY = labels[STR_APPLY_ID];
            STR_MULTI_SELECTION = labels[STR_MULTI_SELECTION_ID];
            STR_SELECT_ALL = labels[STR_SELECT_ALL_ID];
            STR_REFRESH = labels[STR_REFRESH_ID];
        }

        #region Private Variables
        readonly AtlasUserControlDataviewLookup _lookupHost;
        readonly LookupRuntimeModel _lookupModel;
        readonly LookupRuntimeGridBuilder _lookupGridBuilder;
        readonly LookupSingleSelection _lookupSingleSelection;
        readonly LookupMultiSelection _lookupMultiSelection;
        readonly System.Timers.Timer _searchElapseTimer;
        #endregion

        #region Lookup Models
        public LookupRuntimeModel LookupModel { get { return _lookupModel; } }
        public LookupRuntimeGridBuilder LookupGridBuilder { get { return _lookupGridBuilder; } }
        public LookupSingleSelection LookupSingleSelection { get { return _lookupSingleSelection; } }
        public LookupMultiSelection LookupMultiSelection { get { return _lookupMultiSelection; } }
        #endregion

        /// <summary>
        /// Constructor to initialize the <see cref="AtlasUserContentControlLookupDataview"/> object.
        /// </summary>
        /// <param name="lookup">Current Lookup Dataview.</param>
        public AtlasUserContentControlLookupDataview(AtlasUserControlDataviewLookup lookup)
        {
            // Must run first because the grid builder below needs xdgLookupGrid, which exists only
            // after the XAML is loaded.
            InitializeComponent();

            // With AutoReset false the timer fires once per Start. Restarting it on each keystroke
            // means only the last pause of 500 ms triggers a search.
            _searchElapseTimer = new Timer(500);
            _searchElapseTimer.AutoReset = false;
            _searchElapseTimer.Elapsed += FilterTextBox_SearchElapsed;

            this.DataContext = this;
            chkMultiSelect.DataContext = this;
            // The base _host is set before the model is built, because the model constructor reads
            // _host.Client.
            _host = _lookupHost = lookup;

            _lookupGridBuilder = new LookupRuntimeGridBuilder(xdgLookupGrid);
            _lookupSingleSelection = new LookupSingleSelection();
            _lookupMultiSelection = new LookupMultiSelection();
            _lookupModel = new LookupRuntimeModel(_host.Client, LookupGridBuilder, LookupSingleSelection, LookupMultiSelection);
            // The model raises UpdateQuery to push a selection out; OnUpdateQuery forwards it to
            // the owning lookup control.
            LookupModel.UpdateQuery += OnUpdateQuery;

            // Bind to view.
            xdgLookupGrid.DataContext = LookupModel;
        }

        /// <summary>
        /// Callback function for the Update Query event of <see cref="LookupRuntimeModel"/>.
        /// </summary>
        /// <param name="sender">The source <see cref="LookupRuntimeModel"/> object from the event.</param>
        /// <param name="e">The argument passed for this event.</param>
        void OnUpdateQuery(object sender, EventArgs e)
        {
            _lookupHost.InsertLookupValue();
        }

        #region IAtlasContentControlDataview Members
        /// <summary>
        /// Represents parent dataview on which this lookup is displaying data..
        /// </summary>
        public Dataview Dataview
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Represents the query to use in this lookup.
        /// </summary>
        public Query Query
        {
            get
            {
                // Reads the query back from the model rather than from the stored field.
                return LookupModel.Query;
            }
            set
            {
                // Runs before the query is stored. If the box held text, the change raises
                // TextChanged, which removes the model's filter before QueryUpdated sees the new
                // query.
                txtFilter.Text = string.Empty;
                _query = value;
                LookupModel.QueryUpdated(_query);
            }
        }

        /// <summary>
        /// The view is going to be shown or hidden.
        /// </summary>
        /// <param name="sender">The sender f this event.</param>
        /// <param name="e">The argument being passed for the event.</param>
        void AtlasUserContentControlBase_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        void FilterTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string searchText = txtFilter.Text;
            // An empty box removes the filter at once, without waiting for the timer.
            if (string.IsNullOrEmpty(searchText))
            {
                LookupModel.RemoveFilter();
            }
            else
            {
                // Stop then Start restarts the 500 ms countdown. For example, keys typed 200 ms
                // apart ("a", "ab", "abc") lead to one SetFilter("abc") about 500 ms after the
                // last key.
                _searchElapseTimer.Stop();
                _searchElapseTimer.Start();
            }
        }

        void FilterTextBox_SearchElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised off the UI thread, so reading txtFilter and calling the model are
            // marshalled through the Dispatcher.
            Dispatcher.Invoke(new Action(() => {
                string searchText = txtFilter.Text;
                // The text is checked again because the box may have been cleared during the wait;
                // in that case TextChanged has already removed the filter.
                if (!string.IsNullOrEmpty(searchText))
                {
                    LookupModel.SetFilter(searchText);
                }
            }));
        }

        void ApplyLookupUpdateQuery(object sender, RoutedEventArgs e)
        {
            // Apply button handler: the multi-selection helper raises the update for its checked
            // values.
            this.LookupMultiSelection.OnUpdateQuery();
        }

        void InsertSelectAll(object sender, RoutedEventArgs e)
        {
            LookupModel.InsertSelectAll();
        }

        void RefreshLookup(object sender, RoutedEventArgs e)
        {
            LookupModel.RefreshData();
        }
    }
}
