/*
 * Hosts a multi-page query designer: subclasses fill a dictionary of content controls keyed by
 * content type, and this class fans events out to them and gathers their settings back into a
 * query. Loading a saved query or picking a data source sends a query to the relevant pages
 * through QueryUpdated. Changing the field selection notifies the output pages and moves the
 * navigation pane on. When OK or Save is clicked, BuildQuery asks each page to write its part,
 * then lets subscribers amend the result. OK also records the query's data source in the user's
 * most-recent list before handing the query to the registered OK callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.UserControlsWPF.UserControl.Commands;
using System.Windows.Controls;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using System.Diagnostics;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlBaseDesign : AtlasUserControlBase
    {
        #region Events
        public delegate void AtlasUserControlBaseDesignCommandOK(Query query);
        public event AtlasUserControlBaseDesignCommandOK CommandOK;

        public delegate void AtlasUserControlBaseDesignBuildQueryEvent(Query query);
        public event AtlasUserControlBaseDesignBuildQueryEvent BuildQueryEvent;
        #endregion

        #region Fields
        /// <summary>
        /// Callback that receives the built query when the OK button inserts it; InsertQuery calls
        /// it without a null check.
        /// </summary>
        protected CtpAotButtonClick _okButtonClick;
        protected CtpAotButtonClick _okButtonUpdateClick;
        protected CtpAotButtonClick _applyButtonClick;
        protected CtpAotButtonClick _applyButtonUpdateClick;

        private static CommandModel _commandOK;
        private static CommandModel _commandSave;

        /// <summary>
        /// AtlasUserContentControl design controls to be shown on user control
        /// </summary>
        private Dictionary<AtlasContentControlType, IAtlasUserContentControl> _control = new Dictionary<AtlasContentControlType, IAtlasUserContentControl>();
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the Save, OK and Cancel buttons and registers them with the base before setting
        /// their content, so ButtonsAdd sees all three. Save and OK run command objects, while
        /// Cancel uses a plain click handler. The OK button's enabled state is set once from the
        /// current add-in state and is then kept in step through the state's change event.
        /// </summary>
        public AtlasUserControlBaseDesign(AIState aiState)
            : base(aiState)
        {
            this.Loaded += new RoutedEventHandler(grdUserControlBaseDesign_Loaded);
            _commandButton.Add(AtlasUserControlBase.CommandButton.Save, new Button());
            _commandButton.Add(AtlasUserControlBase.CommandButton.OK, new Button());
            _commandButton.Add(AtlasUserControlBase.CommandButton.Cancel, new Button());
            ButtonsAdd(_commandButton);

            _commandButton[AtlasUserControlBase.CommandButton.Save].Content = AtlasUserControlHelper.ImageText("Save", AtlasLabelResource.GetLabel("@LBL213"));
            _commandSave = new BaseDesignSaveCommand("");
            BindCommandToButton(_commandButton[AtlasUserControlBase.CommandButton.Save], _commandSave);

            _commandButton[AtlasUserControlBase.CommandButton.OK].Content = AtlasUserControlBase.InsertLabel;
            _commandOK = new BaseDesignOKCommand("");
            BindCommandToButton(_commandButton[AtlasUserControlBase.CommandButton.OK], _commandOK);

            _commandButton[AtlasUserControlBase.CommandButton.Cancel].Content = AtlasLabelResource.GetLabel("@LBL74");
            _commandButton[AtlasUserControlBase.CommandButton.Cancel].Click += new RoutedEventHandler(cmdCancel_Click);

            aiState_IsButtonsEnabledEvent(AddInState.IsButtonsEnabled);
            aiState.IsButtonsEnabledEvent += new AIStateIsButtonsEnabled(aiState_IsButtonsEnabledEvent);
        }

        /// <summary>
        /// Only the OK button follows this flag; Save and Cancel stay enabled.
        /// </summary>
        void aiState_IsButtonsEnabledEvent(bool isEnabled)
        {
            _commandButton[AtlasUserControlBase.CommandButton.OK].IsEnabled = isEnabled;
        }
        #endregion

        #region Event Handler
        private void grdUserControlBaseDesign_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Does nothing if the query's data connection fails validation. Otherwise each page that
        /// can show a saved query receives it, including the journal upload page. Keys not listed,
        /// such as DataSource itself, are skipped.
        /// </summary>
        protected void AtlasUserControlBaseDesign_LoadSavedQuery(Query query)
        {
            if (ValidateQueryDataConnection(query))
            {
                foreach (AtlasContentControlType key in DesignControl.Keys)
                {
                    switch (key)
                    {
                        case AtlasContentControlType.ColumnSelection:
                        case AtlasContentControlType.OutputOption:
                        case AtlasContentControlType.RangeField:
                        case AtlasContentControlType.Snapshot:
                        case AtlasContentControlType.DataUpload:
                        case AtlasContentControlType.Confirmation:
                        case AtlasContentControlType.JournalHeaderDataUpload:
                            DesignControl[key].QueryUpdated(query);
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Builds a minimal query holding only the connection name and the chosen data source, and
        /// resolves the full connection through the client. It then pushes that query to the
        /// dependent pages, so they reset to the new source. Unlike the saved-query path, the
        /// journal upload page is not included.
        /// </summary>
        protected void AtlasUserControlBaseDesign_LoadDataSource(string connectionName, DataSource dataSource)
        {
            Query query = new QueryImpl();
            query.DataConnection = new DataConnection() { Name = connectionName };
            query.AddDataSource(dataSource);

            DataConnectionSelected = Client.GetDataConnection(query.DataConnection.Name);

            foreach (AtlasContentControlType key in DesignControl.Keys)
            {
                switch (key)
                {
                    case AtlasContentControlType.ColumnSelection:
                    case AtlasContentControlType.OutputOption:
                    case AtlasContentControlType.RangeField:
                    case AtlasContentControlType.Snapshot:
                    case AtlasContentControlType.DataUpload:
                    case AtlasContentControlType.Confirmation:
                        DesignControl[key].QueryUpdated(query);
                        break;
                }
            }
        }

        /// <summary>
        /// Only the output option and snapshot pages depend on field selection. Afterwards the
        /// navigation pane advances one page, for example from index 1 to 2.
        /// </summary>
        protected void AtlasUserControlBaseDesign_FieldSelectionChange(List<AtlasUserControlField> selectedFields)
        {
            foreach (AtlasContentControlType key in DesignControl.Keys)
            {
                if (key == AtlasContentControlType.OutputOption || key == AtlasContentControlType.Snapshot)
                {
                    DesignControl[key].FieldSelectionChange(selectedFields);
                }
            }

            NavigationPane.SelectedIndex++;
        }
        #endregion

        /// <summary>
        /// Each page writes its settings into the query through UpdateQuery, in key order.
        /// BuildQueryEvent subscribers run after all pages have written, so they see the full
        /// query. The data source cleanup runs last, so it acts on whatever the pages and
        /// subscribers left.
        /// </summary>
        public virtual Query BuildQuery()
        {
            Query query = new QueryImpl();

            // add uniquename when created, so that every query will have uniquename.
            query.Attributes[AtlasQueryAttributeName.UniqueName] = Guid.NewGuid().ToString();

            query.QueryType = QueryType;

            foreach (AtlasContentControlType key in DesignControl.Keys)
            {
                Control[key].UpdateQuery(query);
            }

            if (BuildQueryEvent != null)
            {
                BuildQueryEvent(query);
            }

            List<string> tobekept = new List<string>();
                    
            query.PrimaryDataSource.CleanDataSource(tobekept);
            query.RemoveDataSources(tobekept);

            return query;
        }

        #region Content Control shortcut
        /// <summary>
        /// Assigning to this property adds the handler to the OK callback chain instead of
        /// replacing it, so setting it twice makes both handlers run.
        /// </summary>
        public CtpAotButtonClick Obc
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _okButtonClick;
            }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                _okButtonClick += value;
            }
        }

        /// <summary>
        /// Same combining setter as Obc, for the apply callback.
        /// </summary>
        public CtpAotButtonClick Abc
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _applyButtonClick;
            }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                _applyButtonClick += value;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Builds the query first, so a failure in any page's UpdateQuery is caught here. It is
        /// then logged and shown before any dialog opens.
        /// </summary>
        public void SaveClick()
        {
            try
            {
                Query query = BuildQuery();
                frmSaveQueryDialog saveQueryDialog = new frmSaveQueryDialog(new SavedQueryControlModel(query), this);
                saveQueryDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Exception from Atlas User Interface when saving query.", ex);
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        internal void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            InsertQuery();
        }
        /// <summary>
        /// The button label switches to the update label before the query is built, so later clicks
        /// show as updates of the inserted query. Errors from building or from the OK callback are
        /// logged and shown, not rethrown.
        /// </summary>
        public void InsertQuery()
        {
            try
            {
                _commandButton[AtlasUserControlBase.CommandButton.OK].Content = AtlasUserControlBase.UpdateLabel;

                Query query = BuildQuery();

                SaveMostRecentDataSource(query);
                _okButtonClick(query);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Exception from Atlas User Interface.", ex);
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Records the query's primary data source in the user's most-recent list for its query
        /// type. Views are recorded under their parent table. The five upload query types go to the
        /// upload list and all other types go to the general list. A missing primary data source or
        /// an empty name records nothing. Errors are reported here and not rethrown, so InsertQuery
        /// still goes on to the OK callback.
        /// </summary>
        private void SaveMostRecentDataSource(IQuery query)
        {
            try
            {
                if (query.PrimaryDataSource != null)
                {
                    string dataSourceName = query.PrimaryDataSource.Name;

                    if (!string.IsNullOrEmpty(dataSourceName))
                    {
                        if (query.PrimaryDataSource.DataSourceType == DataSourceType.View)
                        {
                            dataSourceName = query.PrimaryDataSource.ParentTable;
                        }

                        AtlasUserDataSource userDataSource;
                        if (query.QueryType.Equals(QueryType.ListReportUpload) || query.QueryType.Equals(QueryType.ListReportCallUpload) || query.QueryType.Equals(QueryType.DepreciationBookUpload) || query.QueryType.Equals(QueryType.JournalUpload) || query.QueryType.Equals(QueryType.JournalUpload2))
                        {
                            userDataSource = UserSettings.UploadDataSource;
                        }
                        else
                        {
                            userDataSource = UserSettings.DataSource;
                        }

                        userDataSource.AddMostRecent(query.QueryType, dataSourceName);
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Error saving most-recent datasource", ex);
                MessageBox.Show(ex.Message, "CyriRen - Atlas 5.0", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion

        #region Properties
        public new CtpCacheFormulasDelegate CachedFormulas
        {
            [DebuggerStepThrough]
            get
            {
                return base.CachedFormulas;
            }
            // Hides the base property: the value is stored on both the base and the DataSource
            // page. If there is no DataSource page, the assignment is ignored and the base value
            // stays unchanged.
            [DebuggerStepThrough]
            set
            {
                IAtlasUserContentControl control;
                bool result = DesignControl.TryGetValue(AtlasContentControlType.DataSource, out control);

                if (result)
                {
                    AtlasUserContentControlDataSource dSControl = (AtlasUserContentControlDataSource)control;
                    base.CachedFormulas = dSControl.CachedFormulas = value;
                }
            }
        }

        public new HostTypes HostType
        {
            [DebuggerStepThrough]
            get
            {
                return base.HostType;
            }
            // Unlike CachedFormulas, this indexes the DataSource page directly, so it needs that
            // page to be present.
            [DebuggerStepThrough]
            set
            {
                base.HostType = ((AtlasUserContentControlDataSource)DesignControl[AtlasContentControlType.DataSource]).HostType = value;
            }
        }

        /// <summary>
        /// Exposes the same dictionary as Control, so a page added through either name is seen by
        /// both.
        /// </summary>
        protected Dictionary<AtlasContentControlType, IAtlasUserContentControl> DesignControl
        {
            [DebuggerStepThrough]
            get
            {
                return Control;
            }
            [DebuggerStepThrough]
            set
            {
                Control = value;
            }
        }

        public Dictionary<AtlasContentControlType, IAtlasUserContentControl> Control
        {
            [DebuggerStepThrough]
            get
            {
                return _control;
            }
            [DebuggerStepThrough]
            set
            {
                _control = value;
            }
        }

        public override Dictionary<string, AtlasDataSourceSettings> DataSourceList
        {
            [DebuggerStepThrough]
            get
            {
                return base.DataSourceList;
            }
            // After storing the list, the DataSource and JournalHeaderDataSource pages reload
            // their data source choices. The cast requires both pages to be
            // AtlasUserContentControlDataSource instances.
            [DebuggerStepThrough]
            set
            {
                base.DataSourceList = value;

                foreach (KeyValuePair<AtlasContentControlType, IAtlasUserContentControl> keyPair in DesignControl)
                {
                    switch (keyPair.Key)
                    {
                        case AtlasContentControlType.DataSource:
                        case AtlasContentControlType.JournalHeaderDataSource:
                            ((AtlasUserContentControlDataSource)keyPair.Value).InitDataSources();
                            break;
                    }
                }
            }
        }

        public override AtlasUserSettings UserSettings
        {
            [DebuggerStepThrough]
            get
            {
                return base.UserSettings;
            }
            // Stores the settings and then lets each data source page present in the dictionary
            // reload from them; pages that are absent are skipped.
            [DebuggerStepThrough]
            set
            {
                base.UserSettings = value;

                if (DesignControl.ContainsKey(AtlasContentControlType.DataSource))
                {
                    ((AtlasUserContentControlDataSource)DesignControl[AtlasContentControlType.DataSource]).InitUserSettings();
                }

                if (DesignControl.ContainsKey(AtlasContentControlType.JournalHeaderDataSource))
                {
                    ((AtlasUserContentControlDataSource)DesignControl[AtlasContentControlType.JournalHeaderDataSource]).InitUserSettings();
                }
            }
        }
        #endregion

        #region AJE
        /// <summary>
        /// Returns DataSource when the selected pane content is not a design page, or is not found
        /// in the dictionary.
        /// </summary>
        public AtlasContentControlType GetActiveContentControlType()
        {
            IAtlasUserContentControl control = NavigationPane.SelectedContent as IAtlasUserContentControl;
            AtlasContentControlType type = AtlasContentControlType.DataSource;

            if (control != null)
            {
                foreach (KeyValuePair<AtlasContentControlType, IAtlasUserContentControl> keyPair in DesignControl)
                {
                    if (keyPair.Value == control)
                    {
                        type = keyPair.Key;
                        break;
                    }
                }
            }

            return type;
        }

        /// <summary>
        /// Assumes the navigation pane holds the pages in the dictionary's key order. If no key
        /// matches, the selection is left unchanged.
        /// </summary>
        public void SetActiveContentControlType(AtlasContentControlType type)
        {
            int i = 0;

            foreach (AtlasContentControlType key in DesignControl.Keys)
            {
                if (IsNavigationContentEqual(key, type))
                {
                    NavigationPane.SelectedIndex = i;
                    break;
                }

                ++i;
            }
        }

        // need to treat different control type content as same
        private static bool IsNavigationContentEqual(AtlasContentControlType type1, AtlasContentControlType type2)
        {
            bool equal = false;

            switch (type1)
            {
                case AtlasContentControlType.ColumnSelection:
                case AtlasContentControlType.OutputOption:
                case AtlasContentControlType.OutputOptionBalance:
                case AtlasContentControlType.SimpleListReport:
                    switch (type2)
                    {
                        case AtlasContentControlType.ColumnSelection:
                        case AtlasContentControlType.OutputOption:
                        case AtlasContentControlType.OutputOptionBalance:
                        case AtlasContentControlType.SimpleListReport:
                            equal = true;
                            break;
                    }
                    break;
                default:
                    if (type1.Equals(type2))
                    {
                        equal = true;
                    }

                    break;
            }

            return equal;
        }
        #endregion

        #region DataConnectionNameReplaceAll
        // To trigger this event
        public void DataConnectionNameReplaceAllEvent(string oldConnectionName, string newConnectionName)
        {
            if (_dataConnectionNameReplaceAll != null)
            {
                _dataConnectionNameReplaceAll(oldConnectionName, newConnectionName);
            }
        }
        #endregion
    }

}
