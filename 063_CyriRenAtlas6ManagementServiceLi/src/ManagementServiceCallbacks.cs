/*
 * Keeps a registry of duplex callback channels, one per client session, each paired with the
 * EventType flags that client asked for. Subscribe and Unsubscribe add or drop the entry for the
 * calling session, which they read from OperationContext.Current, so they are meant to run inside
 * a service operation. RaiseEvent sends one event to every registered channel whose mask includes
 * it. It also prunes channels that are closing, closed or faulted, and channels whose callback
 * throws. All three methods work on the one shared dictionary.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace CyriRen.Atlas6.ManagementServiceLibrary
{
    internal class ManagementServiceCallbacks : IManagementServiceCallbacks
    {
        /// <summary>
        /// Keyed by session id; each value holds the client's callback proxy and its subscription
        /// mask, so a session has at most one entry.
        /// </summary>
        private readonly Dictionary<string, CallbackInfo> _callbacks = new Dictionary<string, CallbackInfo>();

        public void Subscribe(EventType mask)
        {
            try
            {
                var sessionId = OperationContext.Current.SessionId;

                // A second Subscribe from the same session replaces the old entry, so the new mask
                // wins rather than being merged with the old one.
                if (_callbacks.ContainsKey(sessionId))
                {
                    AtlasEventLog.Write("Already subscribed. Removing previous callback subscription.", System.Diagnostics.EventLogEntryType.Error, AtlasEventLog.EventSource.Management);
                    _callbacks.Remove(sessionId);
                }

                // The callback channel is taken from the current call, so only the client that
                // made this call will receive the events.
                _callbacks.Add(sessionId, new CallbackInfo(OperationContext.Current.GetCallbackChannel<IManagementEvents>(), mask));
            }
            catch (System.Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Management);
                // The failure is also broadcast as an ErrorMsg to sessions already subscribed,
                // before it is rethrown to the caller.
                RaiseEvent(EventType.ErrorMsg, new List<object> { ex.Message });
                throw;
            }
            
        }

        public void RaiseEvent(EventType eventToRaise, List<object> arguments)
        {
            // Stale keys are gathered and removed only after the loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            List<string> keysToRemove = new List<string>();

            foreach (KeyValuePair<string, CallbackInfo> entry in _callbacks)
            {
                string pKey = entry.Key;
                CallbackInfo pValue = entry.Value;
                // The proxy is cast to ICommunicationObject only to read its channel state before
                // any call is attempted on it.
                ICommunicationObject channel = (ICommunicationObject)pValue.Callback;

                if (channel.State == System.ServiceModel.CommunicationState.Closing || 
                    channel.State == System.ServiceModel.CommunicationState.Closed ||
                    channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    //if not able to send to callback, remove it
                    keysToRemove.Add(pKey);
                }
                else
                {
                    try
                    {
                        EventType eventSubscription = pValue.Subscriptions;

                        // Each branch needs both the matching event type and that flag set in the
                        // subscriber's mask; an event that no branch matches, or that the client
                        // did not subscribe to, sends nothing and leaves the entry in place.
                        if (eventToRaise == EventType.OnlineUserCountUpdated && eventSubscription.HasFlag(EventType.OnlineUserCountUpdated))
                        {
                            pValue.Callback.OnOnlineUserListChanged(arguments[0] as List<Common.LicensingUtilities.User>);
                        }
                        else if (eventToRaise == EventType.ErrorMsg && eventSubscription.HasFlag(EventType.ErrorMsg))
                        {
                            pValue.Callback.OnErrorMsg(arguments[0] as string);
                        }
                        else if (eventToRaise == EventType.InfoMsg && eventSubscription.HasFlag(EventType.InfoMsg))
                        {
                            pValue.Callback.OnInfoMsg(arguments[0] as string);
                        }
                        else if (eventToRaise == EventType.LicencePoolUpdated && eventSubscription.HasFlag(EventType.LicencePoolUpdated))
                        {
                            pValue.Callback.OnLicensePoolChange(arguments[0] as List<LicensePoolLicense>);
                        }
                        else if (eventToRaise == EventType.DesignerConcurrentUserCountUpdated && eventSubscription.HasFlag(EventType.DesignerConcurrentUserCountUpdated))
                        {
                            // Count and limit values go through ToString and Int32.Parse, so a
                            // boxed 5 or the string "5" both arrive as 5; a value that does not
                            // parse is caught below and drops this subscriber.
                            pValue.Callback.OnDesignerConcurrentUserCountChange(Int32.Parse(arguments[0].ToString()));
                        }
                        else if (eventToRaise == EventType.DesignerMaxConcurrentUserLimitUpdated && eventSubscription.HasFlag(EventType.DesignerMaxConcurrentUserLimitUpdated))
                        {
                            pValue.Callback.OnDesignerMaxConcurrentUserLimitChange(Int32.Parse(arguments[0].ToString()));
                        }
                        else if (eventToRaise == EventType.RuntimeConcurrentUserCountUpdated && eventSubscription.HasFlag(EventType.RuntimeConcurrentUserCountUpdated))
                        {
                            pValue.Callback.OnRuntimeConcurrentUserCountChange(Int32.Parse(arguments[0].ToString()));
                        }
                        else if (eventToRaise == EventType.RuntimeMaxConcurrentUserLimitUpdated && eventSubscription.HasFlag(EventType.RuntimeMaxConcurrentUserLimitUpdated))
                        {
                            pValue.Callback.OnRuntimeMaxConcurrentUserLimitChange(Int32.Parse(arguments[0].ToString()));
                        }
                        else if (eventToRaise == EventType.MobileConcurrentUserCountUpdated && eventSubscription.HasFlag(EventType.MobileConcurrentUserCountUpdated))
                        {
                            pValue.Callback.OnMobileConcurrentUserCountChange(Int32.Parse(arguments[0].ToString()));
                        }
                        else if (eventToRaise == EventType.MobileMaxConcurrentUserLimitUpdated && eventSubscription.HasFlag(EventType.MobileMaxConcurrentUserLimitUpdated))
                        {
                            pValue.Callback.OnMobileMaxConcurrentUserLimitChange(Int32.Parse(arguments[0].ToString()));
                        }
                        else if (eventToRaise == EventType.ServicesLicenseUpdated && eventSubscription.HasFlag(EventType.ServicesLicenseUpdated))
                        {
                            pValue.Callback.OnServicesLicenseUpdated(arguments[0] as List<CyriRen.Atlas6.Common.PCL.Server>);
                        }
                        else if (eventToRaise == EventType.ForceDisconnectByOtherUser && eventSubscription.HasFlag(EventType.ForceDisconnectByOtherUser))
                        {
                            // This is the one event that reads two arguments, and both must be
                            // strings, since they are cast directly rather than with as.
                            pValue.Callback.OnForceDisconnectByOtherUser((string)arguments[0], (string)arguments[1]);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        //log exception and remove callback so we don't keep seeing it.
                        AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Management);
                        // Any exception from a callback, including a bad argument, unsubscribes
                        // that session, so later events skip it.
                        keysToRemove.Add(pKey);
                    }
                }
            }

            //delete stale connections
            foreach(string key in keysToRemove)
            {
                _callbacks.Remove(key);
            }

        }

        public void Unsubscribe()
        {
            try
            {
                var sessionId = OperationContext.Current.SessionId;

                // Unsubscribing a session that has no entry only logs an error and does not throw.
                if (_callbacks.ContainsKey(sessionId))
                {
                    _callbacks.Remove(sessionId);
                }
                else
                {
                    AtlasEventLog.Write($"Failed to unsubscribe.", System.Diagnostics.EventLogEntryType.Error, AtlasEventLog.EventSource.Management);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write(ex, AtlasEventLog.EventSource.Management);
                throw;
            }
        }
    }
}
