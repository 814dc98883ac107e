/*
 * Base for proxies that reach an Atlas server over net.tcp and tell their subclass when the
 * channel faults. A subclass calls InitializeAtlasServerClient, which builds a Windows-secured TCP
 * binding with timeouts and size limits from ConnectionSettings. It then creates the TProxy by
 * reflection, sets credentials and serializer limits, and hooks the channel's Faulted event to
 * HandleFaultedInstance. CloseProxy ends the current Proxy, choosing Close or Abort from its state
 * and the runtime.
 */
using System;
using System.ServiceModel;
using CyriRen.Atlas6.Common.PCL.Client;
using CyriRen.Atlas6.Common.CustomWCFAttributes;
using System.ServiceModel.Channels;
using CyriRen.Atlas6.Contracts.Contract;
using System.Net.Security;

namespace CyriRen.Atlas6.Contracts.Proxy
{
    public abstract class ResilientProxy<TProxy, TChannel> : IResilientProxy where TProxy : ClientBase<TChannel> where TChannel : class
    {
        /// <summary>
        /// Holds the live client. InitializeAtlasServerClient overwrites it without closing an
        /// earlier instance, so call CloseProxy first when re-initializing.
        /// </summary>
        public virtual TProxy Proxy { get; set; }
        protected abstract void HandleFaultedInstance();

        /// <summary>
        /// Static, so it needs no instance. Each call returns a new NetTcpBinding, so changes made
        /// to one, such as the timeouts set below, do not carry over to others.
        /// </summary>
        public static Binding InitializeServerBinding()
        {
            return CreateNetTcpBinding();
        }

        private static NetTcpBinding CreateNetTcpBinding()
        {
            NetTcpBinding binding = new NetTcpBinding
            {
                TransactionFlow = false,
                TransactionProtocol = TransactionProtocol.OleTransactions,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                ListenBacklog = 10,
                MaxBufferPoolSize = ConnectionSettings.DefaultMaxBufferPoolSize,
                MaxBufferSize = ConnectionSettings.DefaultMaxBufferSize,
                MaxConnections = 10,
                MaxReceivedMessageSize = ConnectionSettings.DefaultMaxReceivedMessageSize,
                ReaderQuotas =
                    {
                        MaxDepth = ConnectionSettings.DefaultReaderQuotasMaxDepth,
                        MaxStringContentLength = ConnectionSettings.DefaultReaderQuotasMaxStringContentLength,
                        MaxArrayLength = ConnectionSettings.DefaultReaderQuotasMaxArrayLength,
                        MaxBytesPerRead = ConnectionSettings.DefaultReaderQuotasMaxBytesPerRead,
                        MaxNameTableCharCount = ConnectionSettings.DefaultReaderQuotasMaxNameTableCharCount
                    },
                Security = 
                    {
                        Mode = SecurityMode.Transport,
                        Transport = {ClientCredentialType = TcpClientCredentialType.Windows, ProtectionLevel = ProtectionLevel.EncryptAndSign},
                        Message = { ClientCredentialType = MessageCredentialType.Windows }
                    },
                TransferMode = TransferMode.Buffered,
            };
            // Mono's NetTcpBinding has no reliable session (the property is null there).
            if (binding.ReliableSession != null)
            {
                binding.ReliableSession.Ordered = true;
                binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 10, 0);
                binding.ReliableSession.Enabled = false;
            }
            return binding;
        }

        public void CloseProxy()
        {
            // Before initialization Proxy is null, and the call does nothing.
            if (Proxy != null)
            {
                try
                {
                    // Calling Close on a faulted channel throws, so those states go straight to
                    // Abort. Mono's duplex client ends its session on Abort as on Close, but its
                    // Close then waits out the whole close timeout for a receive-loop signal it
                    // never gives, so under Mono a duplex proxy is aborted.
                    if (Proxy.State == CommunicationState.Closing || Proxy.State == CommunicationState.Closed || Proxy.State == CommunicationState.Faulted
                        || (Proxy is DuplexClientBase<TChannel> && Type.GetType("Mono.Runtime") != null))
                    {
                        Proxy.Abort();
                    }
                    else
                    {
                        Proxy.Close();
                    }
                }
                catch (CommunicationException)
                {
                    // Close can still fail part way if the channel faults or the peer drops; Abort
                    // then tears the channel down locally without a closing handshake.
                    Proxy.Abort();
                }
                catch (TimeoutException)
                {
                    //Bury the exceptions since we are at shutdown and no-one needs know
                    Proxy.Abort();
                }
                catch (Exception)
                {
                    //Bury the exceptions since we are at shutdown and no-one needs know
                    Proxy.Abort();
                }
            }
        }

        protected void ShieldInstance()
        {
            // The handler ignores the sender and event data and leaves the response to the
            // subclass. It is attached only to this Proxy's channel, so a new Proxy needs
            // ShieldInstance again.
            Proxy.InnerChannel.Faulted += (b, c) => HandleFaultedInstance();
        }

        protected void InitializeAtlasServerClient(string serverName, string portNumber, string domain, string userName, string password)
        {
            Binding binding = InitializeServerBinding();

            string serviceName = typeof(TChannel) == typeof(IAtlasServerService) ? "AtlasServerService" : "AdministrativeService";
            EndpointAddress address =  new EndpointAddress(new Uri(String.Format("net.tcp://{0}:{1}/{2}", serverName, portNumber, serviceName)), EndpointIdentity.CreateSpnIdentity(""));
            
            // The timeouts are set on the binding before the proxy is built from it, so the
            // proxy's channel factory uses them.
            binding.CloseTimeout = ConnectionSettings.DefaultCloseTimeout;
            binding.OpenTimeout = ConnectionSettings.DefaultOpenTimeout;
            binding.SendTimeout = ConnectionSettings.DefaultSendTimeout;
            binding.ReceiveTimeout= ConnectionSettings.DefaultReceiveTimeout;

            Proxy = Activator.CreateInstance(typeof (TProxy), binding, address) as TProxy;

            // With no user name the proxy keeps its default Windows client credential, and
            // password and domain are ignored.
            if (!String.IsNullOrEmpty(userName))
            {
                Proxy.ClientCredentials.Windows.ClientCredential = new System.Net.NetworkCredential(userName, password, domain);
            }

            // Serializer limits must be applied before ShieldInstance reads InnerChannel. Creating
            // the channel opens the channel factory, and its behaviours can no longer be changed
            // after that.
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(Proxy.ChannelFactory);
            ShieldInstance();
        }
    }
}
