/*
 * A base WPF user control for content panels shown inside navigation pane items and owned by a
 * host AtlasUserControlBase. The constructor sets the UI language from the current culture, builds
 * a small XML skeleton, fills a map from content type to display label, and merges a colour theme.
 * Setting ContentType uses that map to pick the icon, title and tooltip. The title then goes to
 * the pane header if a PaneItem is already set. The explicit IAtlasUserContentControl methods
 * re-raise matching public events, and QueryUpdated first checks the query's data sources.
 * HostQueryType, DataConnectionValid and QueryUpdated all read the host, so it must be assigned
 * before they are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Threading;
using System.Windows.Markup;

using DevComponents.WpfRibbon;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public delegate void AtlasUserContentControlBaseContentRefresh();
    public delegate void AtlasUserContentControlBaseFieldSelectionChange(List<AtlasUserControlField> selectedFields);
    public delegate void AtlasUserContentControlBaseQueryUpdated(Query query);
    public delegate void AtlasUserContentControlBaseUpdateQuery(Query query); 

    /// <summary>
    /// Derived panels use the protected fields directly, and they share one static _query across
    /// all instances.
    /// </summary>
    public class AtlasUserContentControlBase : System.Windows.Controls.UserControl, IAtlasUserContentControl
    {
        private const string ICON_FORMULA = "Formula";

        protected const string FORMAT_TITLE_ADDITIONAL_INFO = "{0} : {1}";
        private const string STR_ABOUT_ID = "@LBL182"; //About
        private const string STR_RANGEFIELD_ID = "@LBL16"; //Range
        private const string STR_OUTPUTOPTION_ID = "@LBL31"; //Output option
        private const string STR_SNAPSHOT_ID = "@LBL313"; //Snapshot
        private const string STR_SAVEDQUERY_ID = "@LBL239"; //Saved query
        private const string STR_DATASOURCE_ID = "@LBL118"; //Data source
        private const string STR_OUTPUTOPTIONSIMPLELISTREPORT_ID = "@LBL31"; //Output option
        private const string STR_OUTPUTOPTIONBALANCE_ID = "@LBL31"; //Output option
        private const string STR_COLUMNSELECTION_ID = "@LBL251"; //Column selection
        private const string STR_LOOKUP_ID = "@LBL162"; //Lookup
        private const string STR_LABEL_ID = "@LBL325"; //Help Text
        private const string STR_PROPERTIES_ID = "@LBL375"; //Properties
        private const string STR_DOCUMENTATION_ID = "@LBL302"; //Documentation  
        private const string STR_CONFIRMATION_ID = "@LBL384"; //Confirmation  

        private DataSource _dataSource;
        private PaneItem _paneItem;
        protected Aot _aot;
        protected AtlasContentControlType _contentType;
        private QueryType _queryType;
        private BitmapImage _icon = new BitmapImage();
        private string _header = String.Empty;
        protected Dictionary<AtlasContentControlType, string> _contentTypeLabel = new Dictionary<AtlasContentControlType, string>();
        /// <summary>
        /// Returned and set through IPanel, and it stays -1 until a caller assigns it.
        /// </summary>
        protected int _id = -1;
        protected AtlasUserControlBase _host;
        protected static Query _query; 
        private string _title = String.Empty;
        protected string _tooltip = String.Empty;
        private XmlDocument _atlasXmlDoc = new XmlDocument();

        public event AtlasUserContentControlBaseContentRefresh ContentRefresh;
        public event AtlasUserContentControlBaseFieldSelectionChange FieldSelectionChange;
        public event AtlasUserContentControlBaseQueryUpdated QueryUpdated;
        public event AtlasUserContentControlBaseUpdateQuery UpdateQuery;
        


        public AtlasUserContentControlBase()
        {
            // WPF elements default to en-US for formatting and converters, so the culture of the
            // creating thread is applied here instead.
            Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.IetfLanguageTag);
            
            // Create events that will be called
            Loaded += new RoutedEventHandler(AtlasUserContentControl_Loaded);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(AtlasUserContentControl_VisibilityChanged);

            Margin = new Thickness(0);

            // Builds <Atlas><Query/><QueryResults/></Atlas>. SelectSingleNode("Atlas") finds the
            // root because the XPath is evaluated from the document node.
            _atlasXmlDoc.AppendChild(_atlasXmlDoc.CreateElement("Atlas"));
            _atlasXmlDoc.SelectSingleNode("Atlas").AppendChild(_atlasXmlDoc.CreateElement("Query"));
            _atlasXmlDoc.SelectSingleNode("Atlas").AppendChild(_atlasXmlDoc.CreateElement("QueryResults"));

            //Get the labels from the label dll file
            Dictionary<string, string> label = AtlasLabelResource.GetLabels(new List<string>() 
                                            {STR_ABOUT_ID, STR_RANGEFIELD_ID, STR_OUTPUTOPTION_ID, STR_SNAPSHOT_ID, STR_SAVEDQUERY_ID, STR_DATASOURCE_ID,
                                            STR_OUTPUTOPTIONSIMPLELISTREPORT_ID, STR_OUTPUTOPTIONBALANCE_ID,
                                            STR_COLUMNSELECTION_ID, STR_LOOKUP_ID, STR_LABEL_ID, STR_PROPERTIES_ID,
                                            STR_DOCUMENTATION_ID,STR_CONFIRMATION_ID});

            // Only the types added here can later be assigned to ContentType. A few entries use
            // fixed English text instead of a label lookup.
            _contentTypeLabel[AtlasContentControlType.SnapshotDataview] = "Snapshot Dataview";
            _contentTypeLabel[AtlasContentControlType.Lookup] = label[STR_LOOKUP_ID];
            _contentTypeLabel[AtlasContentControlType.Label] = label[STR_LABEL_ID];   
            _contentTypeLabel[AtlasContentControlType.Properties] = label[STR_PROPERTIES_ID];
            _contentTypeLabel[AtlasContentControlType.Navigator] = "Atlas Navigator";
            _contentTypeLabel[AtlasContentControlType.DataUpload] = "Data Upload";
            _contentTypeLabel[AtlasContentControlType.Confirmation] = label[STR_CONFIRMATION_ID];
            // In the About label, a product name is replaced with "Atlas".
            _contentTypeLabel[AtlasContentControlType.About] = label[STR_ABOUT_ID].Replace("Microsoft Dynamics AX", "Atlas");
            _contentTypeLabel[AtlasContentControlType.RangeField] = label[STR_RANGEFIELD_ID];
            _contentTypeLabel[AtlasContentControlType.OutputOption] = label[STR_OUTPUTOPTION_ID];
            _contentTypeLabel[AtlasContentControlType.Snapshot] = label[STR_SNAPSHOT_ID];
            _contentTypeLabel[AtlasContentControlType.SavedQuery] = label[STR_SAVEDQUERY_ID];
            _contentTypeLabel[AtlasContentControlType.DataSource] =  label[STR_DATASOURCE_ID];
            // The three output-option constants hold the same label ID, so OutputOption,
            // OutputOptionSimpleListReport and OutputOptionBalance all get the same text.
            _contentTypeLabel[AtlasContentControlType.OutputOptionSimpleListReport] = label[STR_OUTPUTOPTIONSIMPLELISTREPORT_ID];
            _contentTypeLabel[AtlasContentControlType.OutputOptionBalance] = label[STR_OUTPUTOPTIONBALANCE_ID];
            _contentTypeLabel[AtlasContentControlType.ColumnSelection] = label[STR_COLUMNSELECTION_ID];

            // Setting the color theme
            ColourThemeSet();

        }


        /// <summary>
        /// Occurs when the visibility property has changed to refreh the labels
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AtlasUserContentControl_VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateLabels();
        }

        /// <summary>
        /// Set the color theme
        /// </summary>
        public void ColourThemeSet()
        {
            // A value of 1, 2 or 3 adds the matching theme dictionary. Any other value adds
            // nothing, and the control keeps its inherited resources. Each call appends another
            // dictionary, and WPF resource lookup prefers the dictionaries added last.
            switch (ClientUtility.OfficeTheme())
            {
                case 1:
                    this.Resources.MergedDictionaries.Add(new AtlasUIBlueTheme());
                    break;

                case 2:
                    this.Resources.MergedDictionaries.Add(new AtlasUIGrayTheme());
                    break;

                case 3:
                    this.Resources.MergedDictionaries.Add(new AtlasUIBlackTheme());
                    break;
            }
        }
        /// <summary>
        /// Occurs when the view is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AtlasUserContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLabels();
        }

        /// <summary>
        /// Refresh all labels.
        /// </summary>
        private void UpdateLabels()
        {
        }

        #region properties

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;

                // Update the header if a panel has already been defined
                if (_paneItem != null)
                {
                    // The PaneItem setter only stores the item and does not push the title. If
                    // Title is set before PaneItem, the pane header is not updated, so assign
                    // PaneItem first.
                    NavigationPaneHelper.SetHeaderText(_paneItem, value);
                }
            }
        }

        public QueryType QueryType
        {
            get { return _queryType; }
            set
            {
                _queryType = value;
            }
        }

        /// <summary>
        /// Reads straight through _host, so a null host throws NullReferenceException here and in
        /// DisplayHostQueryType.
        /// </summary>
        public QueryType HostQueryType
        {
            get { return _host.QueryType; }
        }

        public void DisplayHostQueryType()
        {
            // _paneItem must already be set. The listed query types share the Formula icon. Every
            // other type looks up an image named exactly as its enum value, for example "Select"
            // for QueryType.SELECT, so each such image must exist.
            switch (HostQueryType)
            {
                case QueryType.SELECT:
                case QueryType.Selfreference:
                case QueryType.ParentChildLookup:
                case QueryType.ReportUserConfigurationData:
                case QueryType.ReportIntegratedDoubleEntryValidation:
                case QueryType.ReportIntegratedSimpleListValidation:
                case QueryType.ReportSpecialUseValidation:
                case QueryType.UploadValidateAccountsPayableBalance:
                case QueryType.UploadValidateAccountsReceivableBalance:
                   
                    NavigationPaneHelper.SetIcon(_paneItem, ClientUtility.ImageStringGet(ICON_FORMULA, ClientUtility.ImageSize._24, ClientUtility.ImageType.png));
                    NavigationPaneHelper.SetSmallIcon(_paneItem, ClientUtility.ImageStringGet(ICON_FORMULA, ClientUtility.ImageSize._16, ClientUtility.ImageType.png));                   
                    break;
                default:
                    NavigationPaneHelper.SetIcon(_paneItem, ClientUtility.ImageStringGet(HostQueryType.ToString(), ClientUtility.ImageSize._24, ClientUtility.ImageType.png));
                    NavigationPaneHelper.SetSmallIcon(_paneItem, ClientUtility.ImageStringGet(HostQueryType.ToString(), ClientUtility.ImageSize._16, ClientUtility.ImageType.png)); 
                    break;
            }
        }

        /// <summary>
        /// The switch has only a default case, so the queryType argument has no effect.
        /// </summary>
        public void NavigationPaneIcon(QueryType queryType)
        {
            switch (queryType)
            {
                default:
                    break;
            }
        }

        public string Tooltip
        {
            get { return _tooltip; }
            set
            {
                _tooltip = value;
            }
        }

        /// <summary>
        /// This is the numeric identifier stored in _id, which starts at -1.
        /// </summary>
        public int IPanel
        {
            get { return  _id; }
            set
            {
                 _id = value;
            }
        }

        public BitmapImage Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
            }
        }

        public AtlasContentControlType ContentType
        {
            get { return _contentType; }
            set
            {
                _contentType = value;

                // Define the icon !
                _icon = ClientUtility.ImageGet(_contentType.ToString());

                // The tooltip field is written directly, while Title goes through its setter so
                // the pane header also changes. A content type that the constructor did not
                // register throws KeyNotFoundException, and _contentType and _icon have already
                // changed when it does.
                Title = _tooltip = _contentTypeLabel[_contentType];
            }
        }

        #endregion

        #region public methods

         /// <summary>
         /// Each explicit interface method is reachable only through an IAtlasUserContentControl
         /// reference. The method just forwards to the public event of the same name. The null
         /// check skips the call when nothing is subscribed.
         /// </summary>
         void IAtlasUserContentControl.UpdateQuery(Query query)
        {
            if (UpdateQuery != null)
            {
                UpdateQuery(query);
            }
        }
        /// <summary>
        /// Raises the field selection change event with the list of selected fields
        /// </summary>
        /// <param name="selectedFields"></param>
         void IAtlasUserContentControl.FieldSelectionChange(List<AtlasUserControlField> selectedFields)
        {
            if (FieldSelectionChange != null)
            {
                FieldSelectionChange(selectedFields);
            }
        }

         /// <summary>
         /// Data sources are validated only when the host client reports the query's connection as
         /// available. Otherwise no check runs and the list passed to HasErrors stays empty. When
         /// errors are found, QueryUpdated is not raised and the error list is dropped here, so
         /// subscribers never see an invalid query.
         /// </summary>
         void IAtlasUserContentControl.QueryUpdated(Query query)
        {
            List<AtlasQueryValidatorError> errorList = new List<AtlasQueryValidatorError>();

            // Has not the user selected not to connect to the database ?
            if (_host.Client.DataConnectionAvailable(query.DataConnection.Name))
            {
                // Raise an error if there is no data source defined in the query
                AtlasQueryValidator.GetInstance(_host.Client).ValidateDataSourcesExists(query, errorList, false);
            }

            // Raise the event only if there is no error
            if (!AtlasQueryValidatorErrorHelper.HasErrors(errorList))
            {
                if (QueryUpdated != null)
                {
                    QueryUpdated(query);
                }
            }
        }

         /// <summary>
         /// Subscribers get no arguments, so each decides for itself what to reload.
         /// </summary>
         void IAtlasUserContentControl.ContentRefresh()
        {
            if (ContentRefresh != null)
            {
                ContentRefresh();
            }
        }
        #endregion

        /// <summary>
        /// Passing the element itself as the CommandParameter tells the handler which menu item
        /// fired. Targeting this control makes routing start where CreateCommandBinding registers
        /// the command binding. The label becomes the menu text.
        /// </summary>
        protected void BindCommandToMenu(MenuItem elem, CommandModel cmd, string label)
        {
            elem.Command = cmd.Command;
            elem.CommandParameter = elem;
            elem.CommandTarget = this;
            elem.Header = label;
            CreateCommandBinding.SetCommand(this, cmd);
        }

        /// <summary>
        /// This works like BindCommandToMenu but leaves the button content unchanged.
        /// </summary>
        protected void BindCommandToButton(Button elem, CommandModel cmd)
        {
            elem.Command = cmd.Command;
            elem.CommandParameter = elem;
            elem.CommandTarget = this;
        
            CreateCommandBinding.SetCommand(this, cmd);
        }
        public PaneItem PaneItem
        {
            get { return _paneItem; }
            set
            {
                _paneItem = value;
            }
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
            }
        }
        /// <summary>
        /// No local state is kept, so reads and writes go straight to the host's flag. Every
        /// content control of the same host therefore sees the same value.
        /// </summary>
        public bool DataConnectionValid
        {
            get { return _host.DataConnectionValid; }
            set
            {
                _host.DataConnectionValid = value;
            }
        }
    }

    
}
