/*
 * Links two parties through a paired publisher and listener: the publisher creates its own
 * AIControlListener, passing itself, and keeps the property-update callback given at construction.
 * Selection changes flow from NotifyControlSelectionChanged to the listener, which calls each
 * subscribed selection delegate in subscription order. Property updates flow the other way, from
 * the listener's NotifyControlPropertiesUpdated back to the publisher's callback.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.CommonClient.WPF
{
    public class AIControlPublisher
    {
        private AIControlListener _controlListener;
        private AIControlPropertiesDelegate _onControlPropertiesUpdated;

        /// <summary>
        /// The callback must not be null, because OnControlPropertiesUpdated invokes it without a
        /// check.
        /// </summary>
        public AIControlPublisher(AIControlPropertiesDelegate onControlPropertiesUpdated)
        {
            _controlListener = new AIControlListener(this);
            _onControlPropertiesUpdated = onControlPropertiesUpdated;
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
            _onControlPropertiesUpdated.Invoke(controlProperties);
        }
    }

	public class AIControlListener
	{
		private AIControlPublisher _publisher;
		private List<AIControlPropertiesSelectionDelegate> _listenersSelectionChanged = new List<AIControlPropertiesSelectionDelegate>();

		public AIControlListener(AIControlPublisher publisher)
		{
			_publisher = publisher;
		}

		public void Subscribe(AIControlPropertiesSelectionDelegate listenerOnSelectionChanged)
		{
			// A delegate equal to one already subscribed is ignored, so each handler runs at most
			// once per selection change.
			if (!_listenersSelectionChanged.Contains(listenerOnSelectionChanged))
			{
				_listenersSelectionChanged.Add(listenerOnSelectionChanged);
			}
		}

		public void Unsubscribe(AIControlPropertiesSelectionDelegate listenerOnSelectionChanged)
		{
			_listenersSelectionChanged.Remove(listenerOnSelectionChanged);
		}

		public void OnSelectionChanged(AIControlProperties controlProperties, NameValueNodeClass dependencyList)
		{
			// Handlers must not subscribe or unsubscribe while this loop runs, since changing the
			// list during foreach throws InvalidOperationException.
			foreach (var listener in _listenersSelectionChanged)
			{
				listener(controlProperties, dependencyList);
			}
		}

		public void NotifyControlPropertiesUpdated(AIControlProperties controlProperties)
		{
			_publisher.OnControlPropertiesUpdated(controlProperties);
		}
	}
}
