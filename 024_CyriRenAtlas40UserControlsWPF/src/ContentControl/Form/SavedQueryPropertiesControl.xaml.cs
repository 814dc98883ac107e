/*
 * Shows a saved query's properties and lets the user make the query the default drill-down for one
 * extended data type (EDT), stored in the shared AtlasUserSettings. The two-argument SetQuery must
 * run before OK. It fills the tree through the injected preview generator, finds any EDT settings
 * entry that already points at this query, and lists candidate EDTs taken from the AOT attributes
 * of the query's output and range fields. On OK, UpdateEDTUserSettings adds, replaces or removes
 * the dictionary entry and then raises EDTUserSettingsUpdated for the host.
 */
using System;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public partial class SavedQueryPropertiesControl : System.Windows.Controls.UserControl
    {
        public static string strTitle = AtlasLabelResource.GetLabel("@LBL62");

        /// <summary>
        /// True when an existing EDT settings entry already names this saved query as its default
        /// drill-down. InitializeEDTComponents sets it, and OK reads it to choose between
        /// replacing, adding or removing an entry.
        /// </summary>
        private bool _isQueryEDTDrillDownDefault;
        /// <summary>
        /// The matching settings entry, or null when no entry matched.
        /// </summary>
        private AtlasUserEDTSettingsEntry _edtDrillDownInfo;
        private AtlasUserSettings _userSettings;
        private readonly bool _allowEditEDT;

        // Query properties
        AtlasSavedQuery _savedQueryInfo;
        Query _savedQuery;
        ClientServiceResilientProxy _client;
        public event RoutedEventHandler EDTUserSettingsUpdated;

        private readonly IQueryPropertiesPreview _previewGenerator;

        public SavedQueryPropertiesControl(ClientServiceResilientProxy client, AtlasUserSettings userSettings, bool allowEditEDT, IQueryPropertiesPreview previewGenerator)
        {
            // The wait cursor covers XAML loading and is reset to the arrow at the end of the
            // constructor.
            this.Cursor = Cursors.Wait;
            _userSettings = userSettings;
            _allowEditEDT = allowEditEDT;
            _previewGenerator = previewGenerator;
            _client = client;
            InitializeComponent();

            // Upload-template queries hide the whole EDT settings grid.
            if (!_allowEditEDT)
            {
                grdEDTSettings.Visibility = Visibility.Collapsed;
            }
            this.Cursor = Cursors.Arrow;
        }

        public void SetQuery(Query savedQuery, AtlasSavedQuery savedQueryInfo)
        {
            // The query is assigned only after the EDT components are built. UpdateEDTUserSettings
            // depends on it, so OK needs this overload to have run.
            SetQuery(savedQuery);
            _savedQueryInfo = savedQueryInfo;
            InitializeEDTComponents(savedQuery, savedQueryInfo);
            _savedQuery = savedQuery;
        }

        public void SetQuery(Query savedQuery)
        {
            // Labels and types are resolved before the preview generator renders the tree from the
            // query.
            ClientHelper.ResolveLabelsAndTypes(savedQuery);
            _previewGenerator.PopulateTree(trvSavedQueryInfo, savedQuery, _client);
            // The background image is looked up by the query type's enum name.
            imgBackground.Source = ClientUtility.ImageGet(savedQuery.QueryType.ToString());
        }

        private void InitializeEDTComponents(Query savedQuery, AtlasSavedQuery savedQueryInfo)
        {
            // Without saved query info, the checkbox, EDT text and EDT list keep their previous
            // state.
            if (savedQueryInfo == null)
            {
                return;
            }
            _isQueryEDTDrillDownDefault = false;
            _edtDrillDownInfo = null;
            // This scans every entry, and the first whose default drill-down IsEqual to this query
            // wins. If the query is the default for two EDTs, only the first one found is shown.
            foreach (AtlasUserEDTSettingsEntry edtSettings in _userSettings.EDTSettings.EDTSettings.Values)
            {
                if (edtSettings.DefaultDrillDownQuery.IsEqual(savedQueryInfo))
                {
                    _isQueryEDTDrillDownDefault = true;
                    _edtDrillDownInfo = edtSettings;
                    break;
                }
            }

            if (_isQueryEDTDrillDownDefault && _edtDrillDownInfo != null)
            {
                var edtName = _edtDrillDownInfo.EDTName;

                chkUseDefaultEDTDrillDown.IsChecked = true;
                txtEDTName.Text = edtName;
            }
            else
            {
                chkUseDefaultEDTDrillDown.IsChecked = false;
                txtEDTName.Text = String.Empty;
            }

            // This caches AOT lookups by data source name and is shared with the range loop below.
            // For example, a query with two output data sources and a range on the first makes
            // only two AotByName calls.
            Dictionary<string, Aot> aots = new Dictionary<string, Aot>();
            List<string> extendedDataTypes = new List<string>();
            Aot aot;
            AxField axField;
            string extendedDataType;
            foreach (DataSource dataSource in savedQuery.DataSources)
            {
                if (!aots.TryGetValue(dataSource.Name, out aot))
                {
                    aot = _client.AotByName(savedQuery.DataConnection.Name, dataSource.Name);
                    aots[dataSource.Name] = aot;
                }
                foreach (FieldOutputField field in dataSource.OutputFields.Values)
                {
                    axField = aot.Fields[field.Name];
                    // Only non-empty ExtendedDataType attributes count. The Contains check keeps
                    // first-seen order and drops repeats, so three fields sharing one EDT add it
                    // once.
                    if (axField.Attributes.TryGetValue("ExtendedDataType", out extendedDataType) && !string.IsNullOrEmpty(extendedDataType))
                    {
                        if (!extendedDataTypes.Contains(extendedDataType))
                        {
                            extendedDataTypes.Add(extendedDataType);
                        }
                    }
                }                
            }
            
            // Fields used in ranges also contribute EDTs, even when they are not output fields.
            // Their data source is resolved through the field's key.
            List<FieldString> rangeFields = savedQuery.GetRangeFields();
            Aot rangeAot;
            DataSource rangeDataSource;
            foreach (FieldString rangeField in rangeFields)
            {
                rangeDataSource = savedQuery.GetDataSource(rangeField.DataSourceKey);
                if (!aots.TryGetValue(rangeDataSource.Name, out rangeAot))
                {
                    rangeAot = _client.AotByName(savedQuery.DataConnection.Name, rangeDataSource.Name);
                    aots[rangeDataSource.Name] = rangeAot;
                }
                axField = rangeAot.Fields[rangeField.Name];
                if (axField.Attributes.TryGetValue("ExtendedDataType", out extendedDataType) && !string.IsNullOrEmpty(extendedDataType))
                {
                    if (!extendedDataTypes.Contains(extendedDataType))
                    {
                        extendedDataTypes.Add(extendedDataType);
                    }
                }
            }

            // This replaces only the dropdown's items. The Text set above is kept, so an existing
            // EDT name still shows.
            txtEDTName.Items.Clear();
            foreach (string edt in extendedDataTypes)
            {
                txtEDTName.Items.Add(edt);
            }
        }

        private void UpdateEDTUserSettings()
        {
            bool drillDownChecked = chkUseDefaultEDTDrillDown.IsChecked.Value;
            bool drillDownAlreadySet = _isQueryEDTDrillDownDefault;

            // There are four cases. Checked and already set rewrites the entry under its existing
            // EDT name and ignores the typed text. Checked and not set adds an entry for the typed
            // name if it is non-empty. Unchecked and set removes the entry. Unchecked and not set
            // changes nothing.
            if (drillDownChecked)
            {
                if (drillDownAlreadySet)
                {
                    //Nothing changed
                    string edtName = _edtDrillDownInfo.EDTName;
                    // The key combines the client config name, the data connection name and the
                    // EDT name. Removing first keeps Dictionary.Add from throwing on an existing
                    // key.
                    _userSettings.EDTSettings.EDTSettings.Remove(AtlasUserEDTSettings.EdtKey(_client.ConfigName(), _savedQuery.DataConnection.Name, edtName));
                    _userSettings.EDTSettings.EDTSettings.Add(
                        AtlasUserEDTSettings.EdtKey(_client.ConfigName(), _savedQuery.DataConnection.Name, edtName), new AtlasUserEDTSettingsEntry()
                        {
                            DefaultDrillDownQuery = _savedQueryInfo,
                            EDTName = edtName
                        });
                }
                else
                {
                    //Update saved settings
                    string edtName = txtEDTName.Text;
                    if (!string.IsNullOrEmpty(edtName))
                    {
                        // Remove then Add replaces whatever query was previously the default for
                        // the typed EDT under this config and connection.
                        _userSettings.EDTSettings.EDTSettings.Remove(AtlasUserEDTSettings.EdtKey(_client.ConfigName(), _savedQuery.DataConnection.Name, edtName));
                        _userSettings.EDTSettings.EDTSettings.Add(
                            AtlasUserEDTSettings.EdtKey(_client.ConfigName(), _savedQuery.DataConnection.Name, edtName), new AtlasUserEDTSettingsEntry()
                        {
                            DefaultDrillDownQuery = _savedQueryInfo,
                            EDTName = edtName
                        });
                    }
                }
            }
            else
            {
                if (drillDownAlreadySet)
                {
                    //Remove entry
                    _userSettings.EDTSettings.EDTSettings.Remove(AtlasUserEDTSettings.EdtKey(_client.ConfigName(), _savedQuery.DataConnection.Name, _edtDrillDownInfo.EDTName));
                }
            }
            // This is raised after every OK, even when nothing changed, so the hosting window
            // always closes.
            if (EDTUserSettingsUpdated != null)
            {
                EDTUserSettingsUpdated(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// OK only routes into the settings update. Closing is left to whoever handles
        /// EDTUserSettingsUpdated.
        /// </summary>
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            UpdateEDTUserSettings();
        }
    }
}
