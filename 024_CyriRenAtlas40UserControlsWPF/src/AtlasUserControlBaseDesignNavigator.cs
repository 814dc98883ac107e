using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using DevComponents.WpfRibbon;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// AtlasUserControlBaseDesignNavigator is the base user control to control properties and
    /// other controls when in navigation mode. This control is used by the entire tabs on designer page.
    /// </summary>
    public class AtlasUserControlBaseDesignNavigator : AtlasUserControlBase
    {
        private  static string STR_VIEW_ID = "@SYS118438";
        private  static string STR_DATASOURCE_ID = "@SYS9678";
        private  static string STR_LOCATION_ID = "@SYS67386";
        private  static string STR_CALCULATION_ID = "@SYS35254";

        public static string STR_VIEW;
        public static string STR_DATASOURCE;
        public static string STR_LOCATION;
        public static string STR_CALCULATION;

        static AtlasUserControlBaseDesignNavigator()
        {
            List<string> labelIds = new List<string>()
            {
                STR_VIEW_ID,
                STR_DATASOURCE_ID,
                STR_LOCATION_ID,
                STR_CALCULATION_ID
            };

            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(labelIds);
            STR_VIEW = labels[STR_VIEW_ID];
            STR_DATASOURCE = labels[STR_DATASOURCE_ID];
            STR_LOCATION = labels[STR_LOCATION_ID];
            STR_CALCULATION = labels[STR_CALCULATION_ID];
        }

        /// <summary>
        /// ContentGroup is the container parameter set.
        /// </summary>
        AtlasContentGroup _contentGroup;
        /// <summary>
        /// Control is dictionary which hold the user control objects. 
        /// Using enum content control type as key to reference the control.
        /// The enum type will follow the DesignContent order to maintain the consistency throughout code.
        /// </summary>
        private Dictionary<AtlasContentControlType, IAtlasUserContentControl> _control = new Dictionary<AtlasContentControlType, IAtlasUserContentControl>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public AtlasUserControlBaseDesignNavigator(AIState aiState)
            : base(aiState)
        {
            // Three navigator controls are created for DataSource, Properties and Lookup, and the
            // pane headers below are assigned by the same index order.
            List<AtlasUserContentControlNavigator> ctrList = new List<AtlasUserContentControlNavigator>();

            ctrList.Add(new AtlasUserContentControlNavigator(this));
            ctrList.Add(new AtlasUserContentControlNavigator(this));
            ctrList.Add(new AtlasUserContentControlNavigator(this));

            ctrList[0].ContentType = AtlasContentControlType.DataSource;
            ctrList[1].ContentType = AtlasContentControlType.Properties;
            ctrList[2].ContentType = AtlasContentControlType.Lookup;

            // Add to Control dictionary
            foreach (AtlasUserContentControlNavigator ctr in ctrList)
            {
                // Dictionary.Add throws on a duplicate ContentType, so each type may appear only
                // once in ctrList.
                DesignControl.Add(ctr.ContentType, ctr as IAtlasUserContentControl);
            }

            // Call the container control to load all the Control object
            ContentControlAdd(DesignControl);

            // The panes are read back after ContentControlAdd has populated NavigationPane.
            PaneItem[] _panes = new PaneItem[NavigationPane.Items.Count];

            for (int i = 0; i < NavigationPane.Items.Count; i++)
            {
                _panes[i] = NavigationPaneGet(i);
            }
            
            // Indexes 0 to 2 assume at least three panes exist; fewer would throw
            // IndexOutOfRangeException.
            NavigationPaneHelper.SetHeaderText(_panes[0], string.Format("{0}: {1}", STR_VIEW, STR_DATASOURCE));
            NavigationPaneHelper.SetHeaderText(_panes[1], string.Format("{0}: {1}", STR_VIEW, STR_LOCATION));
            NavigationPaneHelper.SetHeaderText(_panes[2], string.Format("{0}: {1}", STR_VIEW, STR_CALCULATION));

        }
        /// <summary>
        /// Content group is the parameter set from UI objects.
        /// </summary>
        public AtlasContentGroup ContentGroup
        {
            get
            {
                return _contentGroup;
            }
            set
            {
                _contentGroup = value;
            }
        }
        /// <summary>
        /// Controls key value pair (i.e. <AtlasContentControlType, IAtlasUserContentControl>) dictionary.
        /// </summary>
        public Dictionary<AtlasContentControlType, IAtlasUserContentControl> Control
        {
            get
            {
                return _control;
            }
            set
            {
                _control = value;
            }
        }
        /// <summary>
        /// DesignControl is an alias for Control, so both properties read and replace the same
        /// dictionary.
        /// </summary>
        protected Dictionary<AtlasContentControlType, IAtlasUserContentControl> DesignControl
        {
            get
            {
                return this.Control;
            }
            set
            {
                this.Control = value;
            }
        }
    }
}
