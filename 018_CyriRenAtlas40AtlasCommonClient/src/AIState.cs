/*
 * Holds client UI state: the host application type, a list of style names sorted when assigned,
 * and a buttons-enabled flag that starts true.
 */
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    public class AIState
    {

        public event AIStateIsButtonsEnabled IsButtonsEnabledEvent;

        public bool IsButtonsEnabled
        {
            get { return _isButtonsEnabled; }
            set { }
        }

		public HostAppType HostAppType
		{
            get { return _hostAppType; }
            set { _hostAppType = value; }
		}

        public List<String> Styles
        { 
            get { return _styles; }
            // List.Sort reorders the assigned list in place, so the caller's own list comes back
            // sorted too; assigning null throws here.
            set {
                _styles= value;
                _styles.Sort();
            }
        }

        private bool _isButtonsEnabled = true;
        private List<String> _styles =  new List<String>();
        private HostAppType _hostAppType;
		
    }
}
