// Stand-in for the HubSpot REST API: request handling shared by every endpoint (authentication
// by hapikey query parameter, routing, JSON answers and HubSpot-style errors).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HubSpotApi
{
    /// <summary>An error answer in HubSpot's JSON error form.</summary>
    internal class ApiException : Exception
    {
        public readonly int Status;
        public readonly string Category;

        public ApiException(int status, string category, string message)
            : base(message)
        {
            Status = status;
            Category = category;
        }
    }

    /// <summary>One request: its method, path segments and query.</summary>
    internal class Request
    {
        public HttpListenerRequest Raw;
        public string Method;
        public string[] Segments;

        public string Query(string name)
        {
            return Raw.QueryString[name];
        }

        /// <summary>All values of a repeated and/or comma-separated query parameter.</summary>
        public List<string> QueryList(string name)
        {
            var values = Raw.QueryString.GetValues(name) ?? new string[0];
            return values.SelectMany(v => v.Split(','))
                .Select(v => v.Trim()).Where(v => v.Length > 0).Distinct().ToList();
        }

        public int QueryInt(string name, int defaultValue)
        {
            var text = Query(name);
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }

            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
            {
                throw new ApiException(400, "VALIDATION_ERROR", "Invalid value for query parameter " + name + ": " + text);
            }

            return v;
        }

        public long QueryLong(string name, long defaultValue)
        {
            var text = Query(name);
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }

            if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v))
            {
                throw new ApiException(400, "VALIDATION_ERROR", "Invalid value for query parameter " + name + ": " + text);
            }

            return v;
        }
    }

    /// <summary>What a handler answers: a status code and an optional JSON body.</summary>
    internal class Response
    {
        public int Status = 200;
        public JToken Body;

        public static Response Json(JToken body, int status = 200)
        {
            return new Response { Body = body, Status = status };
        }
    }

    internal class Router
    {
        private readonly DataStore _store;
        private readonly LegacyApi _legacy;

        public Router(DataStore store)
        {
            _store = store;
            _legacy = new LegacyApi(store);
        }

        public void Handle(HttpListenerContext context)
        {
            Response response;
            try
            {
                var request = new Request
                {
                    Raw = context.Request,
                    Method = context.Request.HttpMethod.ToUpperInvariant(),
                    Segments = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(Uri.UnescapeDataString).ToArray(),
                };
                Authenticate(request);
                lock (_store.Lock)
                {
                    response = Route(request);
                }
            }
            catch (ApiException ex)
            {
                var body = new JObject
                {
                    ["status"] = "error",
                    ["message"] = ex.Message,
                    ["correlationId"] = Guid.NewGuid().ToString(),
                    ["category"] = ex.Category,
                };
                response = Response.Json(body, ex.Status);
            }
            catch (Exception ex)
            {
                response = Response.Json(new JObject
                {
                    ["status"] = "error",
                    ["message"] = "internal error: " + ex.Message,
                    ["correlationId"] = Guid.NewGuid().ToString(),
                }, 500);
            }

            Write(context, response);
            // The key is not written to the console.
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod,
                System.Text.RegularExpressions.Regex.Replace(context.Request.Url.PathAndQuery, "hapikey=[^&]*", "hapikey=***"), response.Status);
        }

        /// <summary>
        /// The API key comes as the hapikey query parameter. A missing or unknown key gets
        /// HubSpot's 401 answer.
        /// </summary>
        private void Authenticate(Request request)
        {
            // Only the hapikey query parameter is read here, so a request that sends just an OAuth
            // 2.0 bearer token in its Authorization header gets this 401; HubSpot's API also
            // accepts such tokens.
            string hapikey = request.Query("hapikey");
            if (hapikey == null)
            {
                throw new ApiException(401, "INVALID_AUTHENTICATION", "Authentication credentials not found. This API supports both API Key and OAuth 2.0 authentication.");
            }

            if (!_store.ApiKeys.Contains(hapikey))
            {
                throw new ApiException(401, "INVALID_AUTHENTICATION", "The API key provided is invalid. View or manage your API key in your portal's integration settings.");
            }
        }

        private Response Route(Request request)
        {
            return _legacy.Route(request, request.Segments) ?? NotFound(request);
        }

        private static Response NotFound(Request request)
        {
            throw new ApiException(404, "OBJECT_NOT_FOUND", "resource not found: " + request.Method + " " + request.Raw.Url.AbsolutePath);
        }

        private static void Write(HttpListenerContext context, Response response)
        {
            try
            {
                context.Response.StatusCode = response.Status;
                if (response.Body != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(response.Body.ToString(Formatting.None));
                    context.Response.ContentType = "application/json;charset=utf-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }

                context.Response.OutputStream.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Could not send the answer: " + ex.Message);
            }
        }
    }
}
