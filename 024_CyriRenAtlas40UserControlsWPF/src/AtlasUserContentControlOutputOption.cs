/*
 * Marks a content control as the output-option kind and lets internal callers announce a load.
 * OutputOptionLoad raises OutputOptionLoadEvent with no arguments to whatever subscribers are
 * attached.
 */
#region Using

using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;
#endregion

namespace CyriRen.Atlas40.UserControlsWPF
{
	#region AtlasUserContentControlOutputOption

    public class AtlasUserContentControlOutputOption : AtlasUserContentControlBase
	{
		#region Delegates
		public event AtlasUserContentControlOutputOptionOutputOptionLoad OutputOptionLoadEvent; 
		#endregion

		#region Constructor
        public AtlasUserContentControlOutputOption()
		{
            ContentType = AtlasContentControlType.OutputOption;
		}

        /// <summary>
        /// Stores the host in the inherited field before setting the content type; the
        /// parameterless constructor leaves the host unset.
        /// </summary>
        public AtlasUserContentControlOutputOption(AtlasUserControlBase host)
        {
            _host = host;
            ContentType = AtlasContentControlType.OutputOption;
        }
		#endregion

		#region Internal Functions

		internal void OutputOptionLoad()
		{
			// With no subscribers the event is null, so this check makes the call a no-op instead
			// of a throw.
			if (OutputOptionLoadEvent != null)
			{
				this.OutputOptionLoadEvent();
			}
		}

		#endregion
	}
	#endregion
}
