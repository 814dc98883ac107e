/*
 * Abstract base that gives its subclasses WCF binding builders for TCP and HTTP endpoints, plus a
 * helper that shuts a channel down without letting errors escape. The TCP binding uses transport
 * security with Windows credentials and 100 MB limits. The HTTP binding uses message security with
 * Windows credentials. Each builder call returns a new binding object.
 */
using System;
using System.ServiceModel.Description;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.ServiceModel.Channels;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;


namespace CyriRen.Atlas40.AtlasCommon
{
    public abstract class ResilientProxy
    {
        protected NetTcpBinding InitializeServerTcpBinding()
        {
            // 104857600 is 100 × 1024 × 1024 bytes, or 100 MB. It is used for the buffers, the
            // largest message and the reader quotas. In Buffered mode WCF requires MaxBufferSize
            // to equal MaxReceivedMessageSize. ListenBacklog and MaxConnections cap pending and
            // pooled connections at 10. The Message credential settings have no effect while Mode
            // is Transport.
            NetTcpBinding serverTcpBinding = new NetTcpBinding
            {
                TransactionFlow = false,
                TransactionProtocol = TransactionProtocol.OleTransactions,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                ListenBacklog = 10,
                MaxBufferPoolSize = 104857600L,
                MaxBufferSize = 104857600,
                MaxConnections = 10,
                MaxReceivedMessageSize = 104857600L,
                TransferMode = TransferMode.Buffered,
                ReaderQuotas =
                {
                    MaxDepth = 104857600,
                    MaxStringContentLength = 104857600,
                    MaxArrayLength = 104857600,
                    MaxBytesPerRead = 104857600,
                    MaxNameTableCharCount = 104857600
                },
                Security = 
                {
                    Mode = SecurityMode.Transport,
                    Transport =
                    {
                        ClientCredentialType = TcpClientCredentialType.Windows,
                        ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign
                    },
                    Message =
                    {
                        ClientCredentialType = MessageCredentialType.Windows
                    }
                }
            };
            // Mono's NetTcpBinding has no reliable session (the property is null there).
            if (serverTcpBinding.ReliableSession != null)
            {
                // Ordering and a 10-minute inactivity timeout are configured, but Enabled is
                // false, so reliable sessions stay off unless a caller turns them on.
                serverTcpBinding.ReliableSession.Ordered = true;
                serverTcpBinding.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(10);
                serverTcpBinding.ReliableSession.Enabled = false;
            }

            return serverTcpBinding;
        }

        protected WSHttpBinding InitializeServerHttpBinding()
        {
            // The buffer pool is 524288 bytes (512 KB), while a single message may reach 100 MB.
            // NegotiateServiceCredential lets the client obtain the service credential during the
            // handshake instead of having it configured in advance.
            WSHttpBinding  httpBinding = new WSHttpBinding
            {
                BypassProxyOnLocal = false,
                TransactionFlow = false,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = 524288L,
                MaxReceivedMessageSize = 104857600L,
                MessageEncoding = WSMessageEncoding.Text,
                TextEncoding = System.Text.Encoding.UTF8,
                UseDefaultWebProxy = true,
                ReaderQuotas =
                {
                    MaxDepth = 104857600,
                    MaxStringContentLength = 104857600,
                    MaxArrayLength = 104857600,
                    MaxBytesPerRead = 104857600,
                    MaxNameTableCharCount = 104857600
                },
                Security =
                {
                    Mode = SecurityMode.Message,
                    Message =
                    {
                        ClientCredentialType = MessageCredentialType.Windows,
                        NegotiateServiceCredential=true,
                        AlgorithmSuite = SecurityAlgorithmSuite.Default
                    }
                }
            };

            return httpBinding;
        }

        /// <summary>
        /// Does nothing for null. It calls Close() for an open or created channel and Abort() for
        /// one already closing, closed or faulted. Every exception from Close() is caught and
        /// followed by Abort(), so callers never see a shutdown failure.
        /// </summary>
        public static void CloseProxy(ICommunicationObject proxy)
        {
            if (proxy != null)
            {
                try
                {
                    // Calling Close() on a faulted channel throws, so such a channel is aborted
                    // and torn down immediately.
                    if (proxy.State == CommunicationState.Closing || proxy.State == CommunicationState.Closed || proxy.State == CommunicationState.Faulted)
                        proxy.Abort();
                    else
                        proxy.Close();
                }
                catch (CommunicationException)
                {
                    proxy.Abort();
                }
                catch (TimeoutException)
                {
                    proxy.Abort();
                }
                catch (Exception)
                {
                    proxy.Abort();
                }
            }
        }
    }
}
