// Stand-in for Simple.OData.Client's WebRequestException: a non-success HTTP answer from the service.
using System;
using System.Net;

namespace Simple.OData.Client
{
    public class WebRequestException : Exception
    {
        public WebRequestException(string message, HttpStatusCode code, string response, Uri requestUri)
            : base(message + " (" + requestUri + ")")
        {
            Code = code;
            Response = response;
        }

        public HttpStatusCode Code { get; private set; }

        /// <summary>Body of the error response as the service sent it.</summary>
        public string Response { get; private set; }
    }
}
