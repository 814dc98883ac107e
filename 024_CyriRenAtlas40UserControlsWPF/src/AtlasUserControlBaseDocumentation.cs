/*
 * Builds a documentation control whose content is a single "About" content control. It registers
 * that control with the base class and sets the first navigation pane's icon. Control and the
 * protected DesignControl alias share one backing dictionary, so an entry added through either
 * name is in the same map.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon.Type;
using DevComponents.WpfRibbon;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlBaseDocumentation : AtlasUserControlBase
    {
        private Dictionary<AtlasContentControlType, IAtlasUserContentControl> _control = new Dictionary<AtlasContentControlType, IAtlasUserContentControl>();

        // Constructor *****************
        public AtlasUserControlBaseDocumentation(AIState aiState, AtlasUserSettings userSettings) : base(aiState)
        {
            UserSettings = userSettings;

            DesignControl.Add(AtlasContentControlType.About, new AtlasUserContentControlAbout(this));

            ContentControlAdd(DesignControl);

            var paneItem = NavigationPaneGet(0);
            NavigationPaneHelper.SetIcon(paneItem, ClientUtility.IconGet("about", 24));

            // The "About" header text is set only when there is no client or it is not logged on;
            // otherwise the pane keeps the header it already has.
            if(this.Client == null || !this.Client.IsLoggedOn()) 
                NavigationPaneHelper.SetHeaderText(paneItem, "About");
        }

        public Dictionary<AtlasContentControlType, IAtlasUserContentControl> Control
        {
            get { return _control; }
            set { _control = value; }
        }

        protected Dictionary<AtlasContentControlType, IAtlasUserContentControl> DesignControl
        {
            get { return Control; }
            set { Control = value; }
        }
    }
}
