// Stand-in for Simple.OData.Client's ODataClientSettings: where the service is and how requests are made.
using System;
using System.Net;
using System.Net.Http;

namespace Simple.OData.Client
{
    public class ODataClientSettings
    {
        public ODataClientSettings()
        {
            RequestTimeout = TimeSpan.FromSeconds(100);
        }

        public ODataClientSettings(string baseUri, ICredentials credentials = null) : this()
        {
            BaseUri = new Uri(baseUri);
            Credentials = credentials;
        }

        public ODataClientSettings(Uri baseUri, ICredentials credentials = null) : this()
        {
            BaseUri = baseUri;
            Credentials = credentials;
        }

        /// <summary>Service root, e.g. http://localhost:5078/data/.</summary>
        public Uri BaseUri { get; set; }

        public ICredentials Credentials { get; set; }

        /// <summary>Called for every request before it is sent (e.g. to add an Authorization header).</summary>
        public Action<HttpRequestMessage> BeforeRequest { get; set; }

        /// <summary>Called for every response before it is read.</summary>
        public Action<HttpResponseMessage> AfterResponse { get; set; }

        public TimeSpan RequestTimeout { get; set; }

        /// <summary>When set, a 404 on a query gives no entries instead of a WebRequestException.</summary>
        public bool IgnoreResourceNotFoundException { get; set; }
    }
}
