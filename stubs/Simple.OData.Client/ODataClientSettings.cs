// Stand-in for Simple.OData.Client's ODataClientSettings: where the service is and how requests are made.
using System;
using System.Net.Http;

namespace Simple.OData.Client
{
    public class ODataClientSettings
    {
        public ODataClientSettings()
        {
            RequestTimeout = TimeSpan.FromSeconds(100);
        }

        public ODataClientSettings(Uri baseUri) : this()
        {
            BaseUri = baseUri;
        }

        /// <summary>Service root, e.g. http://localhost:5078/data/.</summary>
        public Uri BaseUri { get; set; }

        /// <summary>Called for every request before it is sent (e.g. to add an Authorization header).</summary>
        public Action<HttpRequestMessage> BeforeRequest { get; set; }

        public TimeSpan RequestTimeout { get; set; }

        /// <summary>When set, a 404 on a query gives no entries instead of a WebRequestException.</summary>
        public bool IgnoreResourceNotFoundException { get; set; }
    }
}
