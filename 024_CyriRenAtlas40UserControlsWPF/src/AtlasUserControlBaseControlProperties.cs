/*
 * Builds a user control that hosts a control-properties editor and passes control-selection
 * changes on to it. The constructor stores the user settings and the listener, and subscribes
 * ControlSelectionChanged to the listener. It then creates the properties content control,
 * registers it in the DesignControl dictionary and hands that dictionary to ContentControlAdd.
 * Finally it sets the header of navigation pane 0. Each selection change that the listener reports
 * is forwarded unchanged to the properties content control.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommonClient.WPF;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlBaseControlProperties : AtlasUserControlBase
    {
        #region AIControlProperties

        #region private attributes

        private AtlasUserContentControlControlProperties _controlProperties;
        private readonly AIControlListener _controlListener;

        #endregion private attributes


        #region protected attributes

        protected Dictionary<AtlasContentControlType, IAtlasUserContentControl> DesignControl
        {
            get { return _control; }
            set { _control = value; }
        }
        /// <summary>
        /// DesignControl reads and writes this same field, so assigning DesignControl replaces the
        /// dictionary that the constructor filled.
        /// </summary>
        protected Dictionary<AtlasContentControlType, IAtlasUserContentControl> _control = new Dictionary<AtlasContentControlType, IAtlasUserContentControl>() { };

        #endregion protected attributes

        #endregion AIControlProperties

        #region Constructor

        public AtlasUserControlBaseControlProperties(AIControlListener controlListener, AtlasUserSettings userSettings)
        {
            UserSettings = userSettings;
            _controlListener = controlListener;
            // ControlSelectionChanged dereferences _controlProperties, which is assigned only on
            // the next line.
            _controlListener.Subscribe(ControlSelectionChanged);
            _controlProperties = new AtlasUserContentControlControlProperties(this);
            // Dictionary.Add throws if the AIControlProperties key is already present, so this
            // registration happens once per instance.
            DesignControl.Add(AtlasContentControlType.AIControlProperties, _controlProperties);
            ContentControlAdd(DesignControl);

            NavigationPaneHelper.SetHeaderText(NavigationPaneGet(0), "Control Properties");
        }

        #endregion constructor

        public void ControlSelectionChanged(AIControlProperties controlProperties, NameValueNodeClass dependencyList)
        {
            _controlProperties.ControlSelectionChanged(controlProperties, dependencyList);
        }
        
        public AIControlListener ControlListener
        {
            get
            {
                return _controlListener;
            }
        }
    }
}
