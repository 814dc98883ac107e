/*
 * Drives a custom Office ribbon. GetCustomUI hands Office the markup from an embedded resource,
 * and Office then calls the public callbacks with each control's id, which FindControl resolves to
 * a RibbonControl model registered by InitializeControls. The models hold label, image, enabled,
 * visible and pressed state, either stored or computed live through delegates. Assigning stored
 * state raises PropertyChanged, which invalidates the ribbon so Office queries the callbacks
 * again; this only works after Ribbon_Load has supplied the ribbon interface. Load then narrows
 * the designer commands by license, and the two scheduler menus are built as markup on demand from
 * the scheduler service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.Office.Core;
using stdole;
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Security;
using System.Windows;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM;
using MessageBox = System.Windows.MessageBox;

namespace CyriRen.Atlas6.AddIn.Base
{
    /// <summary>
    /// Represents the Atlas ribbon on the Excel workbook.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class Ribbon : IAddInRibbon, IRibbonExtensibility
    {
        /// <summary>
        /// Registry of every control model, keyed by its ribbon id. AddControl fills it and every
        /// callback resolves controls through it, so each id may be registered only once, because
        /// Dictionary.Add throws ArgumentException on a duplicate key.
        /// </summary>
        private readonly Dictionary<string, RibbonControl> _controls = new Dictionary<string, RibbonControl>();

        #region RibbonLib

        /// <summary>
        /// Button that also reports a pressed state to Office's pressed callback; a click still
        /// runs through ButtonControl.Invoke, including any BasedOn forwarding.
        /// </summary>
        internal class ToggleButtonControl : ButtonControl
        {
            private bool _isPressed;

            public ToggleButtonControl(string id) : base(id)
            {
            }

            public bool IsPressed
            {
                // A GetIsPressed delegate takes precedence, so the stored value is returned only
                // when no delegate is set; with _cmdShowSystemNames the stored value is written by
                // OnToggleAction but the getter reads the controller state instead.
                get { return GetIsPressed != null ? GetIsPressed() : _isPressed; }
                // Storing raises PropertyChanged, which invalidates the ribbon once the control
                // has been registered and the ribbon is loaded.
                set { _isPressed = value; Raise(); }
            }

            public Func<bool> GetIsPressed { get; set; }
        }

        /// <summary>
        /// Model behind one ribbon element. A BasedOn target shares its enabled and visible state
        /// with this control, so two ribbon entries can behave as one command.
        /// </summary>
        internal class RibbonControl
        {
            /// <summary>
            /// When set, computes the label on every query and overrides any value stored through
            /// Label.
            /// </summary>
            public Func<string> GetLabel;
            private string _label;
            private bool _isEnabled;
            private bool _isVisible;

            public RibbonControl BasedOn { get; set; }

            public RibbonControl(string id)
            {
                Id = id;
                // The setters call Raise here too, but nothing is subscribed yet, so construction
                // never triggers an invalidation.
                IsEnabled = true;
                IsVisible = true;
            }

            /// <summary>
            /// AddControl subscribes the ribbon to this event. It is raised whenever Label,
            /// IsEnabled, IsVisible, IsPressed or SelectedIndex is assigned, or when Raise is
            /// called directly.
            /// </summary>
            public event Action<RibbonControl> PropertyChanged;

            /// <summary>
            /// Optional live condition checked on every query, such as whether the add-in is
            /// initialized. It is combined with the stored flag rather than replacing it.
            /// </summary>
            public Func<bool> GetEnabled { get; set; }
            public string Id { get; set; }
            public string Image { get; set; }

            public bool IsEnabled
            {
                get
                {
                    // Both conditions must hold. Example: _cmdRefreshNormal is based on
                    // _cmdRefresh, so even with its own GetEnabled returning true, it reports
                    // false when _cmdRefresh's stored flag is false or _cmdRefresh's own
                    // GetEnabled fails, because BasedOn.IsEnabled runs the target's full getter.
                    var isInDocuments = GetEnabled == null || GetEnabled();
                    var isAllowed = BasedOn != null ? BasedOn.IsEnabled : _isEnabled;
                    return isInDocuments && isAllowed;
                }
                set
                {
                    // Writes through to the BasedOn target, so disabling either copy disables the
                    // shared command. The local flag is also kept, but it is not read while
                    // BasedOn is set.
                    if (BasedOn != null) BasedOn.IsEnabled = value;
                    _isEnabled = value; Raise();
                }
            }

            public void Raise()
            {
                // Controls that are not yet registered have no subscribers, so assignments made in
                // object initializers only store their values.
                if (PropertyChanged != null)
                    PropertyChanged(this);
            }
            
            public bool IsVisible
            {
                // Unlike IsEnabled, visibility has no live delegate. When BasedOn is set, it comes
                // only from the target.
                get { return BasedOn != null ? BasedOn.IsVisible : _isVisible; }
                set
                {
                    if (BasedOn != null) BasedOn.IsVisible = value;
                    _isVisible = value;
                    Raise();
                }
            }

            public string SysLabel { get; set; }

            public string Label
            {
                get
                {
                    // Example: _groupInsert sets both GetLabel and Label "Insert". The getter
                    // always returns the localized text from the delegate, so a stored label is
                    // shown only for controls that have no delegate.
                    return GetLabel != null ? GetLabel() : _label;
                }
                set
                {
                    _label = value;
                    Raise();
                }
            }

            public string ScreenTip { get; set; }

            public string SuperTip { get; set; }
        }

        /// <summary>
        /// Entry of a ListControl. AddControl registers it under its own id, so its label and image
        /// can be looked up like any other control.
        /// </summary>
        internal class ItemControl : RibbonControl
        {
            public ItemControl(string id, string label) : base(id)
            {
                Label = label;
            }

        }

        internal class ButtonControl : RibbonControl, IAddInButton
        {
            public ButtonControl(string id) : base(id)
            {
            }

            public event Action Clicked;

            public void Invoke()
            {
                // A button with a BasedOn button forwards the click and skips its own Clicked
                // handlers. This makes cmdRefreshNormal and cmdSplitRefresh run whatever handlers
                // are attached to cmdRefresh.
                if (BasedOn is ButtonControl)
                {
                    ((ButtonControl)BasedOn).Invoke();
                    return;
                }

                // With no handlers attached, a click does nothing.
                if (Clicked != null)
                {
                    Clicked();
                }
            }
        }

        /// <summary>
        /// Model for a list-type ribbon control. Its items and selection are served through the
        /// item-count, item-label, item-image and selected-index callbacks.
        /// </summary>
        internal class ListControl : RibbonControl
        {
            private int _selectedIndex;

            public ListControl(string id) : base(id)
            {
                // The value -1 means no selection, and OnGetSelectedItemIndex reports it until the
                // user picks an item.
                SelectedIndex = -1;
                Items = new List<ItemControl>();
            }

            public List<ItemControl> Items { get; set; }

            public int SelectedIndex
            {
                get { return _selectedIndex; }
                set { _selectedIndex = value; Raise(); }
            }

            public event Action<ItemControl, int> SelectionChanged;

            public void OnSelectionChanged(int index)
            {
                // Writes the field rather than the property, so a selection made in the ribbon
                // raises no PropertyChanged and causes no invalidation. Handlers receive
                // Items[index], so the index must lie within Items.
                _selectedIndex = index; 

                if (SelectionChanged != null)
                {
                    SelectionChanged(Items[index], index);
                }
            }
        }
        #endregion

        #region Build

        /// <summary>
        /// Models for the ribbon elements, all created in InitializeControls. The id passed to each
        /// constructor is the key that callbacks look up with the id the ribbon reports, so these
        /// ids have to match the ids in the markup returned by GetCustomUI.
        /// </summary>
        private RibbonControl _tabAtlas;
        private RibbonControl _groupInsert;
        private RibbonControl _groupInspector;
        private RibbonControl _groupProperties;
        private RibbonControl _groupActions;
        private RibbonControl _groupReporting;
        private RibbonControl _groupHelp;
        private ButtonControl _cmdDataInspector;
        private ButtonControl _cmdFilterInspector;
        private ButtonControl _cmdStyleInspector;
        private ButtonControl _cmdDrillDown;
        private ButtonControl _cmdSplitRefresh;
        private ButtonControl _cmdRefresh;
        private ButtonControl _cmdRefreshAll;
        private ButtonControl _cmdRefreshSelection;
        private ButtonControl _cmdRefreshNormal;
        private ButtonControl _cmdValidateConnections;
        private ButtonControl _cmdEditOptions;
        private ButtonControl _cmdCopySnippet;
        private ButtonControl _cmdPasteSnippet;
        private ButtonControl _cmdOpenSnippet;
        private ButtonControl _cmdManageWorkspaces;
        private ButtonControl _cmdRefreshWithScheduler;
        private ButtonControl _cmdOpenScheduler;
        private ButtonControl _cmdsplitButtonScheduler;
        private ButtonControl _cmdManageSnippets;
        private ToggleButtonControl _cmdPreview;
        private ButtonControl _cmdNew;
        private ButtonControl _cmdSnippets;
        private ButtonControl _cmdPublish;
        private ButtonControl _cmdSnapshot;
        private ButtonControl _cmdAbout;
        private ButtonControl _cmdUpload;
        private ButtonControl _cmdCacheList;
        private ButtonControl _cmdParameters;
        private ButtonControl _cmdNavigation;
        private RibbonControl _menuTools;
        private RibbonControl _menuHelp;
        private ToggleButtonControl _cmdShowSystemNames;
        private ButtonControl _cmdAtlasToggle;
        private ButtonControl _cmdClientPortal;
        private ButtonControl _cmdYoutubeChannel;
        private RibbonControl _menuSnippets;

        internal Dictionary<string, RibbonControl> Controls { get { return _controls; } }

        private void AddControl(RibbonControl control)
        {
            // Subscribing here makes every later change to stored state on the control invalidate
            // the ribbon. Changes made before this call, such as those in object initializers, do
            // not.
            control.PropertyChanged += OnControlPropertyChanged;
            Controls.Add(control.Id, control);

            // Process sub items
            ListControl listControl = control as ListControl;
            // List items are registered as well, so that their ids resolve through FindControl.
            if (listControl != null)
            {
                foreach (var item in listControl.Items)
                {
                    AddControl(item);
                }
            }
        }

        private void OnControlPropertyChanged(RibbonControl obj)
        {
            // Invalidate makes Office query every callback again. Before Ribbon_Load supplies the
            // interface there is nothing to invalidate, and the change stays in the model until
            // the ribbon next asks.
            if (AtlasRibbon != null) AtlasRibbon.Invalidate();
        }

        private RibbonControl FindControl(IRibbonControl control)
        {
            // Looks up the id Office passes. The dictionary indexer throws KeyNotFoundException
            // for an id that was never registered.
            return Controls[control.Id];
        }

        /// <summary>
        /// Callback for clicks. Controls that are not buttons are ignored; buttons run their
        /// handlers, or their BasedOn target's handlers.
        /// </summary>
        public void OnAction(IRibbonControl control)
        {
            ButtonControl btn = FindControl(control) as ButtonControl;
            if (btn != null)
            {
                btn.Invoke();
            }
        }

        public string OnGetLabel(IRibbonControl control)
        {
            var ctrl = FindControl(control);
            return ctrl != null ? ctrl.Label : string.Format("({0})", control.Id);
        }

        public bool OnGetEnabled(IRibbonControl control)
        {
            var ctrl = FindControl(control);
            return ctrl != null && ctrl.IsEnabled;
        }

        public bool OnGetVisible(IRibbonControl control)
        {
            var ctrl = FindControl(control);
            return ctrl == null || ctrl.IsVisible;
        }

        public int OnGetItemCount(IRibbonControl control)
        {
            var dd = FindControl(control) as ListControl;
            // Gives the number of entries Office then requests from OnGetItemLabel and
            // OnGetItemImage, using indices 0 to Count-1.
            return dd != null ? dd.Items.Count : 0;
        }

        public string OnGetItemLabel(IRibbonControl control, int index)
        {
            var dd = FindControl(control) as ListControl;
            return dd != null ? dd.Items[index].Label : string.Format("({0}:{1})", control.Id, index);
        }

        /// <summary>
        /// Office passes both the chosen item's id and its index. Only the index is used, and it
        /// selects Items[index].
        /// </summary>
        public void OnListAction(IRibbonControl control, string itemId, int index)
        {
            var dd = FindControl(control) as ListControl;
            if (dd != null)
            {
                dd.OnSelectionChanged(index);
            }
        }

        public int OnGetSelectedItemIndex(IRibbonControl control)
        {
            var dd = FindControl(control) as ListControl;
            return dd != null ? dd.SelectedIndex : -1;
        }

        public IPictureDisp OnGetItemImage(IRibbonControl control, int index)
        {
            var dd = FindControl(control) as ListControl;
            if (dd != null)
            {
                // An item without an image id yields null, so the entry shows no picture.
                // Otherwise the add-in turns the id into a picture.
                string id = dd.Items[index].Image;
                if (!string.IsNullOrEmpty(id))
                {
                    return _addIn.GetAtlasIcon(id);
                }
            }

            return null;
        }

        public IPictureDisp OnGetImage(IRibbonControl control)
        {
            var ctrl = FindControl(control);
            if (ctrl != null)
            {
                // Same rule as for list items: an empty or null image id means no picture.
                string id = ctrl.Image;
                if (!string.IsNullOrEmpty(id))
                {
                    return _addIn.GetAtlasIcon(id);
                }
            }

            return null;
        }

        public bool OnGetPressed(IRibbonControl control)
        {
            var ctrl = FindControl(control) as ToggleButtonControl;
            // Anything that is not a toggle button reports as not pressed.
            return ctrl != null && ctrl.IsPressed;
        }

        public void OnToggleAction(IRibbonControl control, bool pressed)
        {
            var ctrl = FindControl(control) as ToggleButtonControl;
            if (ctrl != null)
            {
                // The pressed value from Office is stored first, then the click handlers run.
                // Example with cmdShowSystemNames: the state is false and the user presses the
                // button; IsPressed stores true, the handler flips the controller state to true
                // and raises again, and the next OnGetPressed reads the state through GetIsPressed
                // and returns true.
                ctrl.IsPressed = pressed;
                ctrl.Invoke();
            }
        }

        public string GetScreenTip(IRibbonControl control)
        {
            return FindControl(control)?.ScreenTip;
        }

        public string GetSuperTip(IRibbonControl control)
        {
            return FindControl(control)?.SuperTip;
        }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton New { get { return _cmdNew; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton Snippets { get { return _cmdSnippets; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton CopySnippet { get { return _cmdCopySnippet; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton PasteSnippet { get { return _cmdPasteSnippet; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton DataInspector { get { return _cmdDataInspector; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton FilterInspector { get { return _cmdFilterInspector; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton StyleInspector { get { return _cmdStyleInspector; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton DrillDown { get { return _cmdDrillDown; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton Upload { get { return _cmdUpload; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton Refresh { get { return _cmdRefresh; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton RefreshAll { get { return _cmdRefreshAll; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton RefreshSelection { get { return _cmdRefreshSelection; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton Parameters { get { return _cmdParameters; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton Navigation { get { return _cmdNavigation; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton CacheList { get { return _cmdCacheList; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton ValidateConnections { get { return _cmdValidateConnections; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton EditOptions { get { return _cmdEditOptions; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton OpenSnippet { get { return _cmdOpenSnippet; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton ManageWorkspaces { get { return _cmdManageWorkspaces; } }

        /// <summary>IAddInButton from IRibbon.</summary>
        public IAddInButton ManageSnippets { get { return _cmdManageSnippets; } }

        /// <summary>
        /// Initializes the Atlas ribbon.
        /// </summary>
        /// <param name="title">Tab title</param>
        /// <param name="capabilities">Specifies the ribbon commands that are allowed for the given license.</param>
        public void Load(string title, LicTypeAccessVisibility capabilities)
        {
            // A null or empty title keeps the default tab label set in InitializeControls.
            if (!string.IsNullOrEmpty(title)) _tabAtlas.Label = title;

            // Non-designer licenses disable the commands below. This sets their stored flag;
            // buttons that also use GetDesignerRibbonEnabled additionally check the current
            // license every time Office asks.
            bool enable = capabilities.IsDesigner;

            // Each assignment raises PropertyChanged, so once the ribbon is loaded every line here
            // triggers an invalidation. InitializeControls must already have created these
            // buttons, which both constructors ensure.
            New.IsEnabled = enable;
            Snippets.IsEnabled = enable;
            CopySnippet.IsEnabled = enable;
            PasteSnippet.IsEnabled = enable;
            DataInspector.IsEnabled = enable;
            FilterInspector.IsEnabled = enable;
            StyleInspector.IsEnabled = enable;

            _menuHelp.IsEnabled = enable;
        }

        /// <summary>
        /// Builds all control models, registers them in the registry and attaches click handlers.
        /// Load and every callback depend on the fields set here.
        /// </summary>
        protected void InitializeControls()
        {
            // Labels and other values given in object initializers are stored before AddControl
            // subscribes, so none of them causes an invalidation.
            _tabAtlas = new RibbonControl("tabAtlas") { Label = "ATLAS 6.1" };
            // Its label set here is replaced further down, after registration.
            _cmdAtlasToggle = new ToggleButtonControl("cmdAtlasToggle") { Label = "Disabled" };

            _cmdShowSystemNames = new ToggleButtonControl("cmdShowSystemNames") { Label = "Show system names" };
            _groupInsert = new RibbonControl("groupInsert") { GetLabel = () => AtlasLabel.Instance.RibbonInsertGroup, Label = "Insert" };

            _groupInspector = new RibbonControl("groupInspector") { Label = "Inspector", SysLabel = "@LBL2" };
            _groupProperties = new RibbonControl("groupProperties") { GetLabel = () => AtlasLabel.Instance.RibbonPropertiesGroup, Label = "Properties" };
            _groupActions = new RibbonControl("groupActions") { GetLabel = () => AtlasLabel.Instance.RibbonActionGroup, Label = "Actions" };
            _groupReporting = new RibbonControl("groupReporting") { Label = "Reporting", SysLabel = "@LBL4" };
            _groupHelp = new RibbonControl("groupHelp") { GetLabel = () => AtlasLabel.Instance.RibbonHelpGroup, Label = "Help", SysLabel = "@LBL5" };

            // Designer commands use GetDesignerRibbonEnabled, so they also need a designer license
            // at query time. Commands using GetRibbonEnabled only need an initialized and enabled
            // controller.
            _cmdNew = new ButtonControl("buttonNew") { GetLabel = () => AtlasLabel.Instance.RibbonNewButton, GetEnabled = GetDesignerRibbonEnabled, Image = "New", SysLabel = "@LBL0" };
            _cmdSnippets = new ButtonControl("buttonSnippets") { Label = "Snippets", Image = "Snippets", SysLabel = "@LBL6", GetEnabled = GetRibbonEnabled };
            _menuSnippets = new RibbonControl("menuSnippets") { GetEnabled = GetDesignerRibbonEnabled };
            _cmdCopySnippet = new ButtonControl("cmdCopySnippet") { Label = "Copy", GetEnabled = GetDesignerRibbonEnabled };
            _cmdPasteSnippet = new ButtonControl("cmdPasteSnippet") { Label = "Paste", GetEnabled = GetDesignerRibbonEnabled };
            _cmdOpenSnippet = new ButtonControl("cmdOpenSnippet") { GetLabel = () => AtlasLabel.Instance.LoadSnippetEllipsis, GetEnabled = GetDesignerRibbonEnabled };
            _cmdManageWorkspaces = new ButtonControl("cmdManageWorkspaces") { GetLabel = () => AtlasLabel.Instance.ManageWorkspacesEllipsis, GetEnabled = GetDesignerRibbonEnabled };
            _cmdManageSnippets = new ButtonControl("cmdManageSnippets") { GetLabel = () => AtlasLabel.Instance.ManageSnippetsEllipsis, GetEnabled = GetDesignerRibbonEnabled };
            _cmdDataInspector = new ButtonControl("cmdDataInspector") { GetLabel = () => AtlasLabel.Instance.RibbonDataInspectorButton, Image = "DataInspector", GetEnabled = GetDesignerRibbonEnabled };
            _cmdFilterInspector = new ButtonControl("cmdFilterInspector") { GetLabel = () => AtlasLabel.Instance.RibbonFilterButton, Label = "Filter", Image = "FilterInspector", GetEnabled = GetDesignerRibbonEnabled };
            _cmdStyleInspector = new ButtonControl("cmdStyleInspector") { GetLabel = () => AtlasLabel.Instance.RibbonStyleInspectorButton, Label = "Style", Image = "StyleInspector", GetEnabled = GetDesignerRibbonEnabled };
            _cmdDrillDown = new ButtonControl("cmdDrillDown") { GetLabel = () => AtlasLabel.Instance.RibbonDrillDownButton, Label = "Drill down", Image = "Drilldown", GetEnabled = GetRibbonEnabled };
            _cmdValidateConnections = new ButtonControl("cmdValidateConnections") { Label = "Manage data sources...", GetEnabled = GetRibbonEnabled };
            _cmdRefresh = new ButtonControl("cmdRefresh") { GetLabel = () => AtlasLabel.Instance.RibbonRefreshButton, GetEnabled = GetRibbonEnabled, Image = "Refresh" };
            _cmdRefreshAll = new ButtonControl("cmdRefreshAll") { Label = "Refresh all", GetEnabled = GetRibbonEnabled, SysLabel = "@LBL8", Image = "Refresh" };
            // Based on _cmdRefresh, so it shares that button's enabled and visible state and its
            // clicks run _cmdRefresh's handlers. Its own GetEnabled is still checked as well.
            _cmdRefreshNormal = new ButtonControl("cmdRefreshNormal") { GetLabel = () => AtlasLabel.Instance.RibbonRefreshButton, GetEnabled = GetRibbonEnabled, BasedOn = _cmdRefresh, Label = "Refresh", Image = "Refresh" };
            _cmdRefreshSelection = new ButtonControl("cmdRefreshSelection") { GetLabel = () => AtlasLabel.Instance.RibbonRefreshSelectionButton, GetEnabled = GetRibbonEnabled, Label = "Refresh selection", Image = "Refresh" };
            // This container is based on the same refresh button, so disabling the refresh command
            // also disables it.
            _cmdSplitRefresh = new ButtonControl("cmdSplitRefresh") { GetEnabled = GetRibbonEnabled, BasedOn = _cmdRefresh };
            _cmdUpload = new ButtonControl("cmdUpload") { GetLabel = () => AtlasLabel.Instance.RibbonUploadButton, Label = "Upload", GetEnabled = GetRibbonEnabled, Image = "uploadMode" };
            _cmdPreview = new ToggleButtonControl("cmdPreview") { Label = "Preview", SysLabel = "@LBL9", GetEnabled = GetRibbonEnabled, Image = "Preview" };
            _cmdCacheList = new ButtonControl("cmdCacheList") { GetEnabled = GetRibbonEnabled, GetLabel = () => AtlasLabel.Instance.RibbonCacheButton, Label = "Cache list", Image = "cache" };
            _cmdNavigation = new ButtonControl("cmdNavigation") { GetEnabled = GetRibbonEnabled, GetLabel = () => AtlasLabel.Instance.RibbonNavigateButton, Label = "Usages", Image = "Navigation" };
            _cmdPublish = new ButtonControl("cmdPublish") { GetEnabled = GetRibbonEnabled, Label = "Manage Atlas functions..." };
            _cmdSnapshot = new ButtonControl("cmdSnapshot") { GetEnabled = GetRibbonEnabled, Label = "Snapshot workbook..." };
            // With no GetEnabled, About stays usable even before the add-in is initialized; the
            // help entries below behave the same way.
            _cmdAbout = new ButtonControl("cmdAbout") { GetLabel = () => AtlasLabel.Instance.RibbonAboutButton, Image = "aboutAtlas", Label = "About" };
            _cmdParameters = new ButtonControl("cmdParameters") { GetLabel = () => AtlasLabel.Instance.RibbonParametersButton, GetEnabled = GetRibbonEnabled, Label = "Parameters", Image = "ParametersIcon" };
            _menuTools = new RibbonControl("menuTools") { GetEnabled = GetRibbonEnabled, GetLabel = () => AtlasLabel.Instance.RibbonToolsButton, Label = "Tools", Image = "tools" };

            _menuHelp = new RibbonControl("menuHelp") { GetLabel = () => AtlasLabel.Instance.RibbonHelpButton, Image = "help", Label = "Help" };
            _cmdClientPortal = new ButtonControl("cmdClientPortalUrl") { Label = "Client Portal" };
            _cmdYoutubeChannel = new ButtonControl("cmdYoutubeChannel") { Label = "YouTube Channel" };

            // A single name shared by the scheduler labels and tooltips.
            const string SCHEDULER = "Automation";
            // Enabled by the controller flag alone, without the IsInitialized check that
            // GetRibbonEnabled makes.
            _cmdRefreshWithScheduler = new ButtonControl("cmdRefreshWithScheduler")
            {
                Label = SCHEDULER,
                Image = "scheduler",
                ScreenTip = $"Runs the workbook immediately in with {SCHEDULER}",
                GetEnabled = () => _addIn.Controller.IsEnabled
            };
            _cmdRefreshWithScheduler.Clicked += OnRunInScheduler;

            _cmdOpenScheduler = new ButtonControl("cmdOpenScheduler")
            {
                Label = $"Show {SCHEDULER}",
                ScreenTip = $"Shows and activates the {SCHEDULER}",
            };
            // The null-conditional call turns the click into a no-op when no scheduler service is
            // available.
            _cmdOpenScheduler.Clicked += () => GetSchedulerAddIn()?.ShowScheduler();
            // Shown only when the host is Excel. Without an add-in the comparison is false and the
            // button is hidden. It is set before AddControl, so it causes no invalidation.
            _cmdOpenScheduler.IsVisible = _addIn?.HostApplicationType == HostAppType.Excel;

            _cmdsplitButtonScheduler = new ButtonControl("splitButtonScheduler");
            _cmdsplitButtonScheduler.IsVisible = _addIn?.HostApplicationType == HostAppType.Excel;

            _cmdEditOptions = new ButtonControl("cmdEditOptions")
            {
                IsVisible = true,
                GetLabel = () => AtlasLabel.Instance.EditOptions,
            };

            // Registration order does not affect lookups; only the distinctness of the ids
            // matters.
            AddControl(_cmdsplitButtonScheduler);
            AddControl(_cmdRefreshWithScheduler);
            AddControl(_cmdOpenScheduler);

            AddControl(_tabAtlas);
            AddControl(_groupInsert);
            AddControl(_groupInspector);
            AddControl(_groupProperties);
            AddControl(_groupActions);
            AddControl(_groupReporting);
            AddControl(_groupHelp);

            AddControl(_cmdDataInspector);
            AddControl(_cmdStyleInspector);
            AddControl(_cmdFilterInspector);
            AddControl(_cmdDrillDown);
            AddControl(_cmdValidateConnections);
            AddControl(_cmdRefresh);
            AddControl(_cmdRefreshNormal);
            AddControl(_cmdRefreshAll);
            AddControl(_cmdRefreshSelection);
            AddControl(_cmdSplitRefresh);
            AddControl(_cmdPreview);
            AddControl(_cmdShowSystemNames);
            AddControl(_cmdAtlasToggle);
            AddControl(_cmdCacheList);
            AddControl(_cmdUpload);

            AddControl(_cmdYoutubeChannel);
            AddControl(_cmdClientPortal);
            AddControl(_cmdParameters);
            AddControl(_cmdNavigation);

            AddControl(_cmdNew);
            AddControl(_cmdSnippets);

            AddControl(_menuSnippets);
            AddControl(_cmdCopySnippet);
            AddControl(_cmdPasteSnippet);
            AddControl(_cmdManageSnippets);
            AddControl(_cmdManageWorkspaces);
            AddControl(_cmdOpenSnippet);

            AddControl(_menuHelp);
            AddControl(_cmdPublish);
            AddControl(_cmdSnapshot);
            AddControl(_cmdAbout);

            AddControl(_menuTools);
            AddControl(_cmdEditOptions);

            _cmdPreview.Clicked += () =>
            {
                MessageBox.Show("Preview");
            };

            // The pressed state is read live from the controller, so it follows changes made
            // elsewhere once the ribbon is invalidated.
            _cmdShowSystemNames.GetIsPressed = () => _addIn.Controller.State.IsShowSystemNames;
            _cmdShowSystemNames.Clicked += () =>
            {
                _addIn.Controller.State.IsShowSystemNames = !_addIn.Controller.State.IsShowSystemNames;
                // An explicit Raise is needed because flipping the controller state does not touch
                // this control's model, and the ribbon must query the pressed state again.
                _cmdShowSystemNames.Raise();
            };

            // Assigned after AddControl, so this raises PropertyChanged. During construction
            // AtlasRibbon is still null, so nothing is invalidated.
            _cmdAtlasToggle.Label = "Refresh ribbon";
            _cmdAtlasToggle.Clicked += () => _addIn.OnRefreshAtlas();

            // Web addresses are passed to Process.Start, which opens them with the shell's default
            // handler.
            _cmdClientPortal.Clicked += () => Process.Start("https://www.vendor.example/atlas-client-portal");
            _cmdYoutubeChannel.Clicked += () => Process.Start("http://videos.vendor.example/atlas");
            _cmdPublish.Clicked += OnPublish;
            _cmdSnapshot.Clicked += OnSnapshot;
            _cmdAbout.Clicked += () => Process.Start("https://www.vendor.example/excel-based-tools/atlas");
        }

        private bool GetRibbonEnabled()
        {
            // Without an add-in every such command counts as enabled. Otherwise both the
            // initialization flag and the controller flag must be true.
            return _addIn == null || (_addIn.IsInitialized && _addIn.Controller.IsEnabled);
        }

        private bool GetDesignerRibbonEnabled()
        {
            // Three outcomes: a disabled ribbon gives false, unknown license capabilities give
            // false, and otherwise the result is the license's designer flag.
            if(GetRibbonEnabled())
            {
                //Real usage: CurrentCapablities can be null when we are creating the cube in the ETL while SilentRefresh is on (because of background thread). We will consider it as false;
                bool? isDesigner = _addIn.Controller?.LicenseCapabilities?.IsDesigner;
                if(!isDesigner.HasValue)
                {
                    return false;
                }
                return isDesigner.Value;
            }
            return false;
        }

        public event Action Publish;

        private void OnPublish()
        {
            // Both menu handlers delegate straight to the add-in.
            _addIn.ManageExcelFunctions();
        }

        private void OnSnapshot()
        {
            _addIn.SnapshotWorkbook();
        }

        #endregion Build

        /// <summary>
        /// Called when the component is required to refresh the Ribbon definition
        /// </summary>
        public void RefreshRibbon()
        {
            // _ribbon stays null until Ribbon_Load has run.
            _ribbon.Invalidate();
        }

        public Ribbon()
        {
            // Without an add-in, GetRibbonEnabled treats everything as enabled and the Excel-only
            // scheduler buttons stay hidden.
            InitializeControls();
        }

        /// <param name="addIn">Add-in implementation</param>
        public Ribbon(AddInBase addIn)
        {
            // A fresh registry is created before InitializeControls fills it.
            _controls = new Dictionary<string, RibbonControl>();
            _addIn = addIn;
            InitializeControls();
        }

        private IRibbonUI _ribbon;

        private readonly AddInBase _addIn;

        /// <summary>
        /// Gets or sets the Ribbon0 which is the Atlas ribbong interface.
        /// </summary>
        public IRibbonUI AtlasRibbon
        {
            get
            {
                return _ribbon;
            }
            set
            {
                _ribbon = value;
            }
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// Initializes the ribbon.
        /// </summary>
        /// <param name="ribbonUi">The ribbon interface</param>
        public void Ribbon_Load(IRibbonUI ribbonUi)
        {
            // The interface is stored first, so property changes raised during OnRibbonLoaded can
            // already invalidate the ribbon.
            AtlasRibbon = ribbonUi;
            _addIn.OnRibbonLoaded();
        }



        /// <summary>Reads the text of an embedded resource.</summary>
        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                // Resource names are compared ignoring case, so a differently cased name still
                // matches. When no resource matches, the method returns null.
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads an XML to describe the Atlas ribbon.
        /// </summary>
        /// <param name="ribbonID">Ribbon ID</param>
        /// <returns>The XML describing the Ribbon UI.</returns>
        public string GetCustomUI(string ribbonID)
        {
            // Returning null tells Office there is no custom UI for this ribbon id, so the tab
            // appears only where the add-in allows it.
            if (!_addIn.IsShowRibbon(ribbonID))
            {
                return null;
            }

            return GetResourceText("CyriRen.Atlas6.AddIn.Base.AtlasRibbon.xml");
        }
        #endregion IRibbonExtensibility Members

        public void OnQueueToJob(IRibbonControl control)
        {
            // The tag carries the job title that OnGetMenuContentAddToQueue wrote into the dynamic
            // menu.
            string jobTitle = control.Tag;
            GetSchedulerAddIn()?.AddFileToJob(jobTitle);
        }

        private void OnRunInScheduler()
        {
            // Declared outside the try, so the error message can name the profile chosen before
            // the failure.
            string profileUsed = string.Empty;
            try
            {
                var schedulerService = GetSchedulerAddIn();
                if(schedulerService != null)
                {
                    var profiles = schedulerService.GetProfileTitles();
                    // Defaults to the first profile and switches to the one last picked from the
                    // menu if it still exists. Example: with profiles Daily and Weekly and a
                    // last-used Weekly, Weekly runs; with a last-used Old, Daily runs; with an
                    // empty list, null is passed.
                    profileUsed = profiles.FirstOrDefault();
                    if(profiles.Contains(_lastUsedProfile ?? string.Empty))
                    {
                        profileUsed = _lastUsedProfile;
                    }
                    schedulerService.RunWithProfile(profileUsed);
                }
            }
            catch(Exception exc)
            {
                // The profile appears in parentheses only when one was chosen.
                string profileMsg = string.IsNullOrEmpty(profileUsed) ? "" : $"({profileUsed})";
                _addIn.Controller.ShowErrorMessage($"Failed to run Automation {profileMsg}", exc);
            }
        }

        public void OnRunWithProfile(IRibbonControl control)
        {
            // The tag holds the profile title written by OnGetMenuContentRunOnDemand.
            string profileTitle = control.Tag;
            try
            {
                // Remembered before running, so the one-click scheduler button and the menu icon
                // follow this choice even if the run fails.
                _lastUsedProfile = profileTitle;
                GetSchedulerAddIn()?.RunWithProfile(profileTitle);
            }
            catch(Exception exc)
            {
                string profileMsg = string.IsNullOrEmpty(profileTitle) ? "" : $"({profileTitle})";
                _addIn.Controller.ShowErrorMessage($"Failed to run Automation {profileMsg}", exc);
            }
        }

        public IPictureDisp OnGetSchedulerTaskImage(IRibbonControl control)
        {
            // Image callback named in the generated menu markup; it returns the same icon for
            // every caller.
            return _addIn.GetAtlasIcon("clock");
        }

        /// <summary>
        /// Collects attributes for one ribbon element and writes them as a self-closing XML tag,
        /// used to build dynamic menu content.
        /// </summary>
        internal class ControlBuilder
        {
            public string Element { get; set; }

            private Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

            public ControlBuilder(string element, string id)
            {
                Element = element;
                Id = id;
            }

            /// <summary>
            /// Setting a property again overwrites its attribute, because each setter writes to one
            /// fixed dictionary key.
            /// </summary>
            public string Id { set { Attributes["id"] = value; } }
            public string Label { set { Attributes["label"] = value; } }
            public string Title { set { Attributes["title"] = value; } }
            public string Tag { set { Attributes["tag"] = value; } }
            public string GetImage { set { Attributes["getImage"] = value; } }
            public string OnAction { set { Attributes["onAction"] = value; } }
            /// <summary>
            /// Ribbon markup expects lowercase true or false, unlike bool.ToString, which gives
            /// True or False.
            /// </summary>
            public bool Enabled { set { Attributes["enabled"] = value ? "true" : "false"; } }

            public string Xml()
            {
                // Attributes whose value is null are left out, and each value is XML-escaped, so a
                // title like "A&B" is written as label="A&amp;B". The id attribute is set in the
                // constructor, so it is always present.
                var attributes = Attributes
                    .Where(pair => pair.Value != null)
                    .Select(pair => string.Format("{0}=\"{1}\"", pair.Key, SecurityElement.Escape(pair.Value)));
                var attributesString = string.Join(" ", attributes);

                // Example: element button with id cmdRunProfile0 and label Daily yields a single
                // button tag that carries those id and label attributes.
                return string.Format("<{0} {1} />", Element, attributesString);
            }
        }

        /// <summary>
        /// A dynamic menu's content callback must return a menu element in the customUI namespace;
        /// the generated items are placed inside it.
        /// </summary>
        private const string DYNAMIC_MENU_TEMPLATE = "<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">{0}</menu>";

        /// <summary>
        /// Label of the disabled entry shown when the scheduler service exists but is not running.
        /// </summary>
        private static readonly string SCHEDULER_NOT_RUNNING_ERROR = string.Format("{0} is not running", "Automation");

        public string OnGetMenuContentRunOnDemand(IRibbonControl control)
        {
            var schedulerAddIn = GetSchedulerAddIn();
            if(schedulerAddIn != null)
            {
                string markup;
                /* Should be unique as Ribbon will break otherwise as it uses this ID as a key in the dictionary */
                string controlId_EmptyProfiles = "sepEmptyProfiles";
                if(schedulerAddIn.IsRunning)
                {
                    var status = schedulerAddIn.GetStatus();
                    if(!status.CanUse)
                    {
                        markup = new ControlBuilder("button", controlId_EmptyProfiles)
                        {
                            Label = status.Message,
                            Enabled = false
                        }.Xml();
                    }
                    else
                    {
                        var profileTitles = schedulerAddIn.GetProfileTitles();
                        ControlBuilder firstProfile = null;
                        if(profileTitles.Any())
                        {
                            var buttons = new List<ControlBuilder>();
                            for(int i = 0; i < profileTitles.Count; i++)
                            {
                                string profileTitle = profileTitles[i];
                                // Ids use the index, so cmdRunProfile0, cmdRunProfile1 and so on
                                // stay unique within the menu. The tag carries the title that
                                // OnRunWithProfile runs.
                                var button = new ControlBuilder("button", $"cmdRunProfile{i}")
                                {
                                    Tag = profileTitle,
                                    Label = profileTitle,
                                    OnAction = "OnRunWithProfile"
                                };
                                // Only one button gets the clock image: the first by default,
                                // replaced by the last-used profile. Example: with titles A, B and
                                // C and last-used B, B gets the image; with no match, A keeps it.
                                if(i == 0) firstProfile = button;
                                if(string.Equals(_lastUsedProfile, profileTitle))
                                {
                                    firstProfile = button;
                                }
                                buttons.Add(button);
                            }

                            if(firstProfile != null)
                            {
                                firstProfile.GetImage = "OnGetSchedulerTaskImage";
                            }

                            markup = string.Join("\r\n", buttons.Select(builder => builder.Xml()));
                            // The separator is prepended after the buttons are joined, so it heads
                            // the list.
                            markup = new ControlBuilder("menuSeparator", controlId_EmptyProfiles)
                            {
                                Title = "Run profile"
                            }.Xml() + markup;
                        }
                        else
                        {
                            // An empty profile list yields a single disabled entry rather than an
                            // empty menu.
                            markup = new ControlBuilder("button", controlId_EmptyProfiles)
                            {
                                Label = "No profiles",
                                Enabled = false,
                            }.Xml();
                        }
                    }
                }
                else
                {
                    markup = new ControlBuilder("button", controlId_EmptyProfiles)
                    {
                        Label = SCHEDULER_NOT_RUNNING_ERROR,
                        Enabled = false
                    }.Xml();
                }

                return string.Format(DYNAMIC_MENU_TEMPLATE, markup);
            }

            return null;
        }

        public string OnGetMenuContentAddToQueue(IRibbonControl control)
        {
            var schedulerAddIn = GetSchedulerAddIn();
            if (schedulerAddIn != null)
            {
                string markup;
                /* Should be unique as Ribbon will break otherwise as it uses this ID as a key in the dictionary */
                string controlId_EmptyProfiles = "sepEmptyJobs";
                if(schedulerAddIn.IsRunning)
                {
                    var status = schedulerAddIn.GetStatus();
                    if(!status.CanUse)
                    {
                        markup = new ControlBuilder("button", controlId_EmptyProfiles)
                        {
                            Label = status.Message,
                            Enabled = false
                        }.Xml();
                    }
                    else
                    {
                        var jobTitles = schedulerAddIn.GetJobTitles();
                        if(jobTitles.Any())
                        {
                            markup = string.Join("\r\n", jobTitles.Select((jobTitle, i) =>
                            {
                                // Ids use the index, so cmdAddToJob0, cmdAddToJob1 and so on stay
                                // unique within the menu.
                                var builder = new ControlBuilder("button", $"cmdAddToJob{i}")
                                {
                                    Tag = jobTitle,
                                    Label = jobTitle,
                                    OnAction = "OnQueueToJob",
                                    GetImage = "OnGetSchedulerTaskImage"
                                };
                                return builder.Xml();
                            }));
                            
                            markup = new ControlBuilder("menuSeparator", controlId_EmptyProfiles)
                            {
                                Title = "Add to queue"
                            }.Xml() + markup;
                        }
                        else
                        {
                            markup = new ControlBuilder("button", controlId_EmptyProfiles)
                            {
                                Label = "No queues",
                                Enabled = false
                            }.Xml();
                        }
                    }
                }
                else
                {
                    markup = new ControlBuilder("button", controlId_EmptyProfiles)
                    {
                        Label = SCHEDULER_NOT_RUNNING_ERROR,
                        Enabled = false
                    }.Xml();
                }

                return string.Format(DYNAMIC_MENU_TEMPLATE, markup);
            }

            return null;
        }

        private ISchedulerRibbonAddIn GetSchedulerAddIn()
        {
            // Every scheduler call goes through the add-in. A null result means no scheduler is
            // present, and each caller in this class then skips its work or returns null.
            return _addIn.GetSchedulerService();
        }

        private static readonly string SCHEDULER_NOT_LICENSED_ERROR = string.Format("{0} is unlicensed.", "Automation");

        /// <summary>
        /// Null until a profile is picked from the run menu. It is read by the one-click run and
        /// when choosing which menu entry gets the icon.
        /// </summary>
        private string _lastUsedProfile;
    }
}
