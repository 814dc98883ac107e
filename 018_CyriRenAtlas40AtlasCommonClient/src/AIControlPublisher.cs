/*
 * Owns exactly one listener, created in the constructor with a reference back to this publisher,
 * so the two form a two-way channel. Selection changes enter here and reach the listener's
 * subscribers. Property updates enter at the listener and end at the delegate given to the
 * constructor.
 */
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using System.Diagnostics;
namespace CyriRen.Atlas40.AtlasCommonClient
{
    public class AIControlPublisher
    {
        private AIControlListener _controlListener;
        private AIControlPropertiesDelegate _onControlPropertiesUpdated;

        public AIControlPublisher(AIControlPropertiesDelegate onControlPropertiesUpdated)
        {
            _controlListener = new AIControlListener(this);
            _onControlPropertiesUpdated = onControlPropertiesUpdated;
            Debug.Assert(_controlListener != null, "Control Listener is null");
            // These asserts run only in debug builds; otherwise a null delegate first shows up as
            // a NullReferenceException on a property update.
            Debug.Assert(_onControlPropertiesUpdated != null, "OnControlPropertiesUpdate delegate is null");
        }

        public AIControlListener GetListener()
        {
            return _controlListener;
        }

        public void NotifyControlSelectionChanged(AIControlProperties controlProperties, NameValueNodeClass dependencyList)
        {

            _controlListener.OnSelectionChanged(controlProperties, dependencyList);
        }

        public void OnControlPropertiesUpdated(AIControlProperties controlProperties)
        {
            _onControlPropertiesUpdated(controlProperties);
        }
    }
}
