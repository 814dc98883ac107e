/*
 * Drives a label picker: the user searches label strings by text and language, or browses their
 * favourite labels, in an Infragistics data grid, and the chosen label's id and text feed the
 * host's query. The static constructor resolves all display strings once through
 * AtlasLabelResource. Instance state is the single _labelsList bound to the grid, plus
 * _lastSelected, which UpdateDataSource keeps at row 0 whenever one is set. SearchLabel and
 * LoadFavouriteLabels refill that list and then call UpdateDataSource. LabelUpdateQuery writes the
 * code and language boxes into an outgoing Query, and LabelQueryUpdated reads them back and
 * re-selects the label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter; //for DataRecord class
using Infragistics.Windows.DataPresenter.Events; //for FieldLayoutInitializedEventArgs class.
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using ClientUtility = CyriRen.Atlas40.AtlasCommonClient.ClientUtility;
using DataConnection = CyriRen.Atlas40.AtlasCommon.Client.DataConnection;
using Query = CyriRen.Atlas40.AtlasCommon.Type.Query;
using QueryImpl = CyriRen.Atlas40.AtlasCommon.Type.QueryImpl;
using AtlasQueryAttributeName = CyriRen.Atlas40.AtlasCommon.Type.AtlasQueryAttributeName;
using Field = CyriRen.Atlas40.AtlasCommon.Type.Field;
using FieldString = CyriRen.Atlas40.AtlasCommon.Type.FieldString;
using DataSource = CyriRen.Atlas40.AtlasCommon.Type.DataSource;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using System.ComponentModel;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public partial class AtlasUserContentControlLabel : AtlasUserContentControlBase
    {
        #region Constants
        /// <summary>
        /// Each *_ID field holds a label resource key; the field of the same name without the
        /// suffix receives its resolved text in the static constructor.
        /// </summary>
        public static string SEARCH_CANCEL_TOOLTIP_ID = "@LBL389";

        private static readonly String STR_SELECT_LABEL_ID = "@LBL230";
        private static readonly String STR_USER_DEFAULT_ID = "@LBL273";
        private static readonly String STR_ENTER_SEARCH_CRITERIA_ID = "@LBL278";
        public static string GRID_LABEL_LABELID_ID = "@LBL198";
        public static string GRID_LABEL_LABELSTRING_ID = "@LBL111";
        public static string GRID_LABEL_LABELSTRING_FAV_ID = "@LBL212";
        private static readonly String STR_REMOVE_FROM_FAVOURITES_ID = "@LBL277";
        private static readonly String STR_ADD_TO_FAVOURITES_ID = "@LBL276";

        private static readonly String STR_LANGUAGE_CODE_ID = "@LBL135";
        /// <summary>
        /// Same key as GRID_LABEL_LABELSTRING_ID, so STR_LABEL and GRID_LABEL_LABELSTRING resolve
        /// to the same text and the key appears twice in the list sent to GetLabels.
        /// </summary>
        private static readonly String STR_LABEL_ID = "@LBL111";

        /// <summary>
        /// Null until the static constructor assigns it from the resolved labels.
        /// </summary>
        public static String SEARCH_CANCEL_TOOLTIP;
        private static readonly String STR_SELECT_LABEL;
        private static readonly String STR_USER_DEFAULT;

        private static readonly String STR_ENTER_SEARCH_CRITERIA;
        public static string GRID_LABEL_LABELID;
        public static string GRID_LABEL_LABELSTRING;
        public static string GRID_LABEL_LABELSTRING_FAV;
        private static readonly String STR_REMOVE_FROM_FAVOURITES;
        private static readonly String STR_ADD_TO_FAVOURITES;


        private static readonly String STR_LANGUAGE_CODE;
        private static readonly String STR_LABEL;
        /// <summary>
        /// Assigned the same resolved text as STR_SELECT_LABEL in the static constructor.
        /// </summary>
        public static string GRID_CHECKBOX_TOOLTIP;
        /// <summary>
        /// Grid field names; they match the SearchResults property names and are used for the sort
        /// descriptions and for swapping the LabelString column caption.
        /// </summary>
        public static string GRID_FIELD_LABELID = "LabelId";
        public static string GRID_FIELD_LABELSTRING = "LabelString";
        
        /// <summary>
        /// Icon names passed to ClientUtility.IconGet for the favourites context-menu item.
        /// </summary>
        public static string IMAGE_FAVOURITES_ADD = "Favorites_Add";
        public static string IMAGE_FAVOURITES_DELETE = "Favorites_Delete";
        #endregion
        
        /// <summary>
        /// UpdateDataSource sets this; the constructor resets it to false after its own
        /// UpdateDataSource call, so the first time the control becomes visible the favourites are
        /// loaded.
        /// </summary>
        private bool isGridPopulatedBefore;
        /// <summary>
        /// One list instance stays bound as the grid's DataSource; every refill clears and re-adds
        /// into this object rather than replacing it.
        /// </summary>
        private readonly AtlasBindingList<SearchResults> _labelsList = new AtlasBindingList<SearchResults>();

        static AtlasUserContentControlLabel()
        {
            var labels = new List<string>
                                {
                                    SEARCH_CANCEL_TOOLTIP_ID,
                                    STR_SELECT_LABEL_ID,
                                    STR_USER_DEFAULT_ID,
                                    STR_ENTER_SEARCH_CRITERIA_ID,
                                    GRID_LABEL_LABELID_ID,
                                    GRID_LABEL_LABELSTRING_ID,
                                    GRID_LABEL_LABELSTRING_FAV_ID,
                                    STR_REMOVE_FROM_FAVOURITES_ID,
                                    STR_ADD_TO_FAVOURITES_ID,
                                    STR_LANGUAGE_CODE_ID,
                                    STR_LABEL_ID                                    
                                };

            // Resolves every key in one GetLabels call, then copies each result by key into its
            // display field.
            var returndict = AtlasLabelResource.GetLabels(labels);
            SEARCH_CANCEL_TOOLTIP = returndict[SEARCH_CANCEL_TOOLTIP_ID];
            STR_SELECT_LABEL = returndict[STR_SELECT_LABEL_ID];
            STR_USER_DEFAULT = returndict[STR_USER_DEFAULT_ID];
            STR_ENTER_SEARCH_CRITERIA = returndict[STR_ENTER_SEARCH_CRITERIA_ID];
            GRID_LABEL_LABELID = returndict[GRID_LABEL_LABELID_ID];
            GRID_LABEL_LABELSTRING = returndict[GRID_LABEL_LABELSTRING_ID];
            GRID_LABEL_LABELSTRING_FAV = returndict[GRID_LABEL_LABELSTRING_FAV_ID];
            STR_REMOVE_FROM_FAVOURITES = returndict[STR_REMOVE_FROM_FAVOURITES_ID];
            STR_ADD_TO_FAVOURITES = returndict[STR_ADD_TO_FAVOURITES_ID];
            STR_LANGUAGE_CODE = returndict[STR_LANGUAGE_CODE_ID];
            STR_LABEL = returndict[STR_LABEL_ID];

            GRID_CHECKBOX_TOOLTIP = STR_SELECT_LABEL;
        }

        /// <summary>
        /// ContentType is set before InitializeComponent, and the XAML-named controls are used only
        /// after it. LabelUpdateQuery is hooked to the base UpdateQuery event, so building the
        /// host's query pulls in this control's code and language.
        /// </summary>
        public AtlasUserContentControlLabel(AtlasUserControlBase host)
        {
            ContentType = AtlasContentControlType.Label;
            InitializeComponent();

            _host = host;

            UpdateQuery += LabelUpdateQuery;
            // Binds the still-empty list; this sets isGridPopulatedBefore, which is then reset to
            // false.
            UpdateDataSource();
            isGridPopulatedBefore = false;

            // Installs a descending sort on LabelString; xdgField_FieldLayoutInitialized replaces
            // it with an ascending sort on the same field when that event fires.
            xdgField.DefaultFieldLayout.SortedFields.Clear();
            FieldSortDescription sd = new FieldSortDescription();
            sd.FieldName = GRID_FIELD_LABELSTRING;
            sd.Direction = System.ComponentModel.ListSortDirection.Descending;
            xdgField.DefaultFieldLayout.SortedFields.Add(sd);

            lblTitle.Content = STR_SELECT_LABEL;
            txtBoxLanguage.EmptyText = STR_USER_DEFAULT;
            txtBoxSearch.EmptyText = STR_ENTER_SEARCH_CRITERIA;
        }

        /// <summary>
        /// Backing store for CurrentlySelectedLabel; UpdateDataSource inserts it at the top of the
        /// grid.
        /// </summary>
        private SearchResults _lastSelected; // Last selected in query mode

        /// <summary>
        /// The setter stores the value and pushes its id and text into txtBoxCode and lblLabel
        /// through SelectLabel. It does not touch IsSelected on either the old or the new item.
        /// </summary>
        public SearchResults CurrentlySelectedLabel
        {
            get { return _lastSelected; }
            set
            {
                _lastSelected = value;
                SelectLabel(value);
            }
        }

        /// <summary>
        /// UpdateQuery handler: marks the query as a label query on the current connection and
        /// copies the text boxes as typed, so a language beginning with '=' is sent unresolved,
        /// unlike LanguageValue.
        /// </summary>
        public void LabelUpdateQuery(Query query)
        {
            query.QueryType = QueryType.Label;
            query.DataConnection.Name = GetConnectionName();
            query.Attributes[AtlasQueryAttributeName.Label] = txtBoxCode.Text;
            query.Attributes[AtlasQueryAttributeName.Language] = txtBoxLanguage.Text;
        }
        /// <summary>
        /// Reverse of LabelUpdateQuery: loads the label id and language from the query into the
        /// text boxes, fetches the label text for the resolved language, and makes a new ticked
        /// SearchResults the current label.
        /// </summary>
        public void LabelQueryUpdated(Query query)
        {
            String labelId = query.Attributes[AtlasQueryAttributeName.Label];
            String language = query.Attributes[AtlasQueryAttributeName.Language];
            // Stored so that GetConnectionName uses this query's connection from now on.
            _query = query;
            txtBoxCode.Text = labelId;
            // An empty or missing language keeps whatever the language box already holds.
            if (!String.IsNullOrEmpty(language))
            {
                txtBoxLanguage.Text = language;
            }
            String labelLanguage = LanguageValue;
            string labelText = _host.Client.GetLabelByLanguage(labelId, labelLanguage);
            lblLabel.Text = labelText;

            SearchResults lastSelected = new SearchResults
            {
                LabelId = labelId,
                LabelString = labelText,
                IsSelected = true
            };

            CurrentlySelectedLabel = lastSelected;
            // Because SearchResults equality is by LabelId, a grid row with the same id is removed
            // and this new object takes its place at row 0.
            UpdateDataSource();
        }

        /// <summary>
        /// Text starting with '=' is treated as a reference: the remainder goes to the host's
        /// GetControlValue, so "=Lang" yields the value of host control "Lang". Any other text is
        /// returned unchanged.
        /// </summary>
        private string LanguageValue
        {
            get
            {
                string languageValue = txtBoxLanguage.Text;
                if (txtBoxLanguage.Text.StartsWith("="))
                {
                    languageValue = _host.GetControlValue(txtBoxLanguage.Text.Substring(1));
                }
                return languageValue;
            }
        }

        /// <summary>
        /// With non-empty search text, runs a server-side search on the current connection and
        /// rebuilds the list from the returned id-to-text pairs. With empty text, it shows the
        /// favourites instead. The wait cursor is shown while this runs.
        /// </summary>
        private void SearchLabel(string language, String searchText)
        {
            Cursor = Cursors.Wait;
            if (!String.IsNullOrEmpty(searchText))
            {
                // Restores the search caption, since LoadFavouriteLabels replaces it with the
                // favourites caption.
                xdgField.DefaultFieldLayout.Fields["LabelString"].Label = GRID_LABEL_LABELSTRING;

                ClientServiceResilientProxy client = _host.Client;
                Dictionary<string, string> result = client.LabelSearch(GetConnectionName(), language, searchText);
                _labelsList.Clear();
                foreach (KeyValuePair<string, string> pair in result)
                {
                    SearchResults searchResult = new SearchResults();
                    searchResult.LabelId = pair.Key;
                    searchResult.LabelString = pair.Value;
                    _labelsList.Add(searchResult);
                }
                // Sorted before UpdateDataSource, so the current selection still ends up at index
                // 0 ahead of the sorted rows.
                _labelsList.Sort(new SearchResultComparer());

                UpdateDataSource();
            }
            else
            {
                LoadFavouriteLabels();
            }

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Null clears both the code box and the label text.
        /// </summary>
        private void SelectLabel(SearchResults selectedLabel)
        {
            string labelId = string.Empty;
            string labelString = string.Empty;

            if (selectedLabel != null)
            {
                labelId = selectedLabel.LabelId;
                labelString = selectedLabel.LabelString;
            }
            
            txtBoxCode.Text = labelId;
            lblLabel.Text = labelString;
        }

        /// <summary>
        /// Column captions are set when the grid loads, using the resolved label strings.
        /// </summary>
        private void grdLabels_Loaded(object sender, RoutedEventArgs e)
        {
            lblCode.Content = STR_LABEL;
            lblLanguage.Content = STR_LANGUAGE_CODE;
        }

        /// <summary>
        /// Acts only on becoming visible: loads favourites if nothing has filled the grid yet, and
        /// sets the host's query type to Label on every show.
        /// </summary>
        private void AtlasUserContentControlLabel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (!isGridPopulatedBefore)
                {
                    LoadFavouriteLabels();
                }
                _host.QueryType = QueryType.Label;
            }
        }
        /// <summary>
        /// Enter starts a search using the resolved language, not the raw language text.
        /// </summary>
        private void LabelSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                SearchLabel(LanguageValue, txtBoxSearch.Text);
            }
        }

        /// <summary>
        /// Starts the host's reference edit from the resolved language; a null or empty result
        /// leaves the language box unchanged.
        /// </summary>
        private void LanguageRefEdit_Click(object sender, RoutedEventArgs e)
        {
            string refResult = ReferenceHelper.PerformReferenceEdit(_host, LanguageValue, "Language");
            if (!String.IsNullOrEmpty(refResult))
            {
                txtBoxLanguage.Text = refResult;
            }
        }

        /// <summary>
        /// Builds a free-form query over LanguageTable with LanguageId as its range field, on the
        /// current connection, and opens frmRangeLookup modally. The chosen criteria come back
        /// through ApplyLanguageCriteria.
        /// </summary>
        private void LanguageLookup_Click(object sender, RoutedEventArgs e)
        {
            DataSource dataSource = new DataSource(DataSourceType.Table, "LanguageTable");
            FieldString fieldString = new FieldString(string.Empty, dataSource, "LanguageId");
            Query freeForm = new QueryImpl();
            freeForm.AddDataSource(dataSource);
            dataSource.RangeFields.Add(fieldString.Key, fieldString);
            freeForm.DataConnection.Name = GetConnectionName();
            CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.frmRangeLookup rlookUp = new CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.frmRangeLookup(50, fieldString, _host, freeForm, true);
            rlookUp.RangeCriteriaApply += ApplyLanguageCriteria;
            rlookUp.lblFieldName.Content = _host.Client.FieldNameToLabel(GetConnectionName(), dataSource,  "LanguageId");
            rlookUp.txtFieldName.Text = string.Empty;
            rlookUp.ShowDialog();
        }

        /// <summary>
        /// Prefers the connection of the last query received in LabelQueryUpdated; otherwise takes
        /// the client's first data connection. With no connections, or on any exception (which is
        /// logged), it returns an empty string.
        /// </summary>
        private string GetConnectionName()
        {
            String connectionName = string.Empty;
            try
            {
                if (_query != null && _query.DataConnection != null)
                {
                    connectionName = _query.DataConnection.Name;
                }
                else
                {
                    DataConnection connection = _host.Client.DataConnections().FirstOrDefault();
                    if (connection != null)
                    {
                        connectionName = connection.ConnectionName;
                    }
                }
            }
            catch (Exception err)
            {
                AtlasEventLog.Write(string.Format("Failed to retrieve default label connection name: {0}", err.Message), err);
            }
            return connectionName;
        }

        /// <summary>
        /// Empty criteria are ignored so that cancelling the lookup keeps the current language.
        /// </summary>
        private void ApplyLanguageCriteria(string criteria)
        {
            if (!String.IsNullOrEmpty(criteria))
            {
                txtBoxLanguage.Text = criteria;
            }
        }

        /// <summary>
        /// Raised by a row's checkbox. Ticking a row unticks the previous current label first, so
        /// only one row stays ticked, then makes the ticked row current. Unticking clears the
        /// current label and its text boxes.
        /// </summary>
        private void Label_ItemCheckChanged(object sender, RoutedEventArgs e)
        {
            DataRecordCellArea elem = GetDataRecordFromChild(sender);
            DataRecord dr = elem.Record;
            var labelString = dr.DataItem as SearchResults;
            if (labelString.IsSelected)
            {
                if (CurrentlySelectedLabel != null)
                {
                    CurrentlySelectedLabel.IsSelected = false;
                }
                CurrentlySelectedLabel = labelString;
            }
            else
            {
                CurrentlySelectedLabel = null;
            }
        }

        /// <summary>
        /// Helper method that goes up the chain form a child visual element until a DataRecordCellArea object is found
        /// in the chain. This is useful to get a reference to the desired DataRecordCellArea that contains
        /// the visual element that raised the event in the first place (in this particular case, the checkbox has
        /// been clicked).
        /// </summary>
        /// <param name="childElement">Child visual element</param>
        /// <returns>DataRecordCellArea object that is the ancestor of the child element</returns>
        private static DataRecordCellArea GetDataRecordFromChild(object childElement)
        {
            DataRecordCellArea retVal = null;
            if (childElement != null)
            {
                retVal = Infragistics.Windows.Utilities.GetAncestorFromType(childElement as DependencyObject, typeof(DataRecordCellArea), true) as DataRecordCellArea;
            }

            return retVal;
        }

        /// <summary>
        /// Orders by LabelString using string.CompareTo, which applies the current culture's
        /// comparison rules.
        /// </summary>
        protected internal class SearchResultComparer : IComparer<SearchResults>
        {
            public int Compare(SearchResults x, SearchResults y)
            {
                return x.LabelString.CompareTo(y.LabelString);
            }
        }

    /// <summary>
    /// Sets an ascending LabelString sort in place of the descending one set in the constructor.
    /// </summary>
    private void xdgField_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
{
    xdgField.DefaultFieldLayout.SortedFields.Clear();
    FieldSortDescription sd = new FieldSortDescription();
    sd.FieldName = GRID_FIELD_LABELSTRING;
    sd.Direction = System.ComponentModel.ListSortDirection.Ascending;
    xdgField.DefaultFieldLayout.SortedFields.Add(sd);
} 
        /// <summary>
        /// Context-menu handler that toggles favourite status for the row in the menu's
        /// DataContext: removes an existing favourite, otherwise adds it. The grid is not reloaded
        /// here.
        /// </summary>
        private void AddToFavourites_click(object sender, RoutedEventArgs e)
        {
            DataRecord drx = ((MenuItem) sender).DataContext as DataRecord;
            
            if (drx == null)
            {
                return;
            }

            var dataitem = drx.DataItem as SearchResults;
            
            if (dataitem == null )
            {
                return;
            }
            
            bool isExist = _host.UserSettings.Favourites.LabelExists(dataitem.LabelId);
            
            if (!isExist)
            {
                _host.UserSettings.Favourites.AddLabel(dataitem.LabelId);
            }
            else
            {
               _host.UserSettings.Favourites.RemoveLabel(dataitem.LabelId);  
            }
        }

        /// <summary>
        /// Returns null when no grid record is selected or its item is not a SearchResults.
        /// </summary>
        private SearchResults GetSelectedLabelInGrid()
        {
            SearchResults searchResult = null;
            DataRecord drc = GetSelectedGridRecord();
            if (drc != null)
            {
                searchResult = drc.DataItem as SearchResults;
            }

            return searchResult;
        }

        /// <summary>
        /// A selected cell takes precedence over a selected record, and only the first of either is
        /// used. A selected record that is not a DataRecord yields null.
        /// </summary>
        private DataRecord GetSelectedGridRecord()
        {
            DataRecord drc = null;
            // get selected record
            if (xdgField.SelectedItems != null)
            {
                if(xdgField.SelectedItems.Cells.Count > 0)
                {
                    drc = xdgField.SelectedItems.Cells[0].Record;
                }
                else if (xdgField.SelectedItems.Records.Count > 0)
                {
                    drc = xdgField.SelectedItems.Records[0] as DataRecord;
                } 
            }

            return drc;
        }

        /// <summary>
        /// When the context menu loads, its first item is relabelled and re-iconed to "remove" or
        /// "add" according to the grid's selected label. This uses the grid selection, whereas the
        /// click handler uses the menu's DataContext. With nothing selected, the item keeps its
        /// current header and icon.
        /// </summary>
        private void AddToFavourites_Loaded(object sender, RoutedEventArgs e)
        {
            var drc = GetSelectedLabelInGrid();
            var but = (MenuItem) ((ContextMenu) sender).Items[0];

            if (drc != null)
            {
                // set to favourite or not
                bool isExist = _host.UserSettings.Favourites.LabelExists(drc.LabelId);
                
                if (isExist)
                {
                    but.Header = STR_REMOVE_FROM_FAVOURITES;
                    but.Icon = ClientUtility.IconGet(IMAGE_FAVOURITES_DELETE);
                }
                else
                {
                    but.Header = STR_ADD_TO_FAVOURITES;
                    but.Icon = ClientUtility.IconGet(IMAGE_FAVOURITES_ADD);
                }
            }
        }

        /// <summary>
        /// Switches to the favourites caption and rebuilds the list from the host's favourite ids,
        /// in their stored order. Each label text is fetched with an empty language argument before
        /// the list is rebound.
        /// </summary>
        public void LoadFavouriteLabels()
        {
            xdgField.DefaultFieldLayout.Fields[GRID_FIELD_LABELSTRING].Label = GRID_LABEL_LABELSTRING_FAV;
            _labelsList.Clear();
            foreach (string favouriteLabel in _host.UserSettings.Favourites.Labels)
            {
                string labelString = _host.Client.GetLabelByLanguage(favouriteLabel, string.Empty);
                var searchResult = new SearchResults();
                searchResult.LabelId = favouriteLabel;
                searchResult.LabelString = labelString;
                _labelsList.Add(searchResult);
            }
            UpdateDataSource();
        }

        /// <summary>
        /// Marks the grid as populated, then moves the current label to index 0: Contains and
        /// Remove use SearchResults.Equals, so a row with the same LabelId is dropped even if it is
        /// another object. For example, [A, B, C] with B current becomes [B, A, C].
        /// </summary>
        public void UpdateDataSource()
        {
            isGridPopulatedBefore = true;
            if (CurrentlySelectedLabel != null)
            {
                if (_labelsList.Contains(CurrentlySelectedLabel))
                {
                    _labelsList.Remove(CurrentlySelectedLabel);
                }
                _labelsList.Insert(0, CurrentlySelectedLabel);
            }

            xdgField.DataSource = _labelsList;
        }

        private void cmdFavorites_Clicked(object sender, RoutedEventArgs e)
        {
            LoadFavouriteLabels();
        }


    }
}
