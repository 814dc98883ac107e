/*
 * Fans selection changes out to subscribed delegates and sends property updates back to the
 * publisher given at construction. That publisher calls OnSelectionChanged, which invokes each
 * subscriber in subscription order with the same arguments. NotifyControlPropertiesUpdated goes
 * the other way, through the publisher to its own delegate.
 */
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    public class AIControlListener
    {
        private List<AIControlPropertiesSelectionDelegate> _listenersSelectionChanged = new List<AIControlPropertiesSelectionDelegate>();
        private AIControlPublisher _publisher;
        

        public AIControlListener(AIControlPublisher publisher) 
        {
            _publisher = publisher;
        }

        /// <summary>
        /// Delegates that compare equal are stored once, so subscribing the same handler twice
        /// still gives one call per change.
        /// </summary>
        public void Subscribe(AIControlPropertiesSelectionDelegate listenerOnSelectionChanged)
        {
            if(!_listenersSelectionChanged.Contains(listenerOnSelectionChanged))
                _listenersSelectionChanged.Add(listenerOnSelectionChanged);
        }

        public void Unsubscribe(AIControlPropertiesSelectionDelegate listenerOnSelectionChanged)
        {
            // Removing a handler that was never subscribed does nothing.
            _listenersSelectionChanged.Remove(listenerOnSelectionChanged);
        }

        public void OnSelectionChanged(AIControlProperties controlProperties, NameValueNodeClass dependencyList)
        {
            // A handler that subscribes or unsubscribes during this loop changes the list being
            // enumerated and causes an InvalidOperationException.
            foreach (AIControlPropertiesSelectionDelegate controlDelegate in _listenersSelectionChanged)
            {
                controlDelegate(controlProperties, dependencyList);
            }
        }

        public void NotifyControlPropertiesUpdated(AIControlProperties controlProperties)
        {
            _publisher.OnControlPropertiesUpdated(controlProperties);
        }

    }
}
