namespace CyriRen.Atlas6.ServerServiceLibrary.HubSpot
{
    using System;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    using CyriRen.Atlas6.Common;

    /// <summary>
    /// Hubspot Web Class provides methods to communicating with HubSpot Web API
    /// </summary>
    internal class HubspotWeb : IHubspotWeb
    {
        /// <summary>
        /// Performs an asynchronous HTTP Get request to a specified Uri as an asynchronous operation and return the content as a string.
        /// </summary>
        /// <param name="uri">
        /// The Uri the request is sent to.
        /// </param>
        /// <param name="table">
        /// table
        /// </param>
        /// <param name="loopCount">
        /// Loop Count
        /// </param>
        /// <returns>
        /// The HTTP response message which includes information contents in JSON.
        /// </returns>
        public async Task<string> GetAsync(string uri, string table, int loopCount)
        {
            // Stays empty only if no attempt returned a response; otherwise it holds the body of
            // the first response that arrived.
            var responsetext = string.Empty;
            // Up to three attempts; only an exception from the send itself causes a retry.
            for (var loop = 1; loop <= 3; loop++)
            {
                // A new client is created and disposed on each attempt, so nothing is shared
                // between tries.
                using (var client = new HttpClient())
                {
                    HttpResponseMessage result = null;
                    try
                    {
                        result = await client.GetAsync(uri); 
                    }
                    catch (Exception ex)
                    {
                        // On the third failed attempt the original exception is rethrown to the
                        // caller instead of being logged.
                        if (loop == 3)
                        {
                            throw;
                        }
                        // Write and continue
                        AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ServerService);
                    }

                    // Null here means the send threw and was logged, so the loop moves on to the
                    // next attempt.
                    if (result != null)
                    {
                        // An error status code throws at once and is never retried, because this
                        // line is outside the try block.
                        result.EnsureSuccessStatusCode();
                        responsetext = await result.Content.ReadAsStringAsync();
                        // Stops after the first response that arrives, so a success is never sent
                        // again.
                        break;
                    }
                }
            }

            return responsetext;
        }

        /// <summary>
        /// Performs an asynchronous HTTP POST request to a specified Uri as an asynchronous operation
        /// </summary>
        /// <param name="uri">
        /// The Uri the request is sent to.
        /// </param>
        /// <param name="data">
        /// Data is in JSON
        /// </param>
        /// <returns>
        /// The HTTP response message which includes information contents in JSON.
        /// </returns>
        public async Task<string> PostAsync(string uri, string data)
        {
            var responsetext = string.Empty;
            // Same three-attempt rule as GetAsync: only send exceptions are retried, and the body
            // is sent again on each attempt.
            for (var loop = 1; loop <= 3; loop++)
            {

                using (var client = new HttpClient())
                {
                    HttpResponseMessage result = null;
                    try
                    {
                        // A new StringContent is built on each attempt, since content is disposed
                        // together with its request.
                        result = await client.PostAsync(uri, new StringContent(data, Encoding.UTF8, "application/json")); 
                    }
                    catch (Exception ex)
                    {
                        if (loop == 3)
                        {
                            throw;
                        }
                        // Write and continue
                        AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ServerService);
                    }

                    if (result != null)
                    {
                        // An error status code throws at once without any further attempt.
                        result.EnsureSuccessStatusCode();
                        responsetext = await result.Content.ReadAsStringAsync();
                        break;
                    }
                }
            }

            return responsetext;
        }

        /// <summary>
        /// Performs an asynchronous HTTP Put request to a specified Uri as an asynchronous operation
        /// </summary>
        /// <param name="uri">
        /// The Uri the request is sent to.
        /// </param>
        /// <param name="data">
        /// Data is in JSON
        /// </param>
        /// <returns>
        /// The HTTP response message which includes information contents in JSON.
        /// </returns>
        public async Task<string> PutAsync(string uri, string data)
        {
            var responsetext = string.Empty;
            // Same three-attempt rule as PostAsync, so the PUT may reach the server more than once
            // if an earlier attempt failed partway.
            for (var loop = 1; loop <= 3; loop++)
            {

                using (var client = new HttpClient())
                {
                    HttpResponseMessage result = null;
                    try
                    {
                        result = await client.PutAsync(uri, new StringContent(data, Encoding.UTF8, "application/json")); 
                    }
                    catch (Exception ex)
                    {
                        if (loop == 3)
                        {
                            throw;
                        }
                        // Write and continue
                        AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ServerService);
                    }

                    if (result != null)
                    {
                        // An error status code throws at once without any further attempt.
                        result.EnsureSuccessStatusCode();
                        responsetext = await result.Content.ReadAsStringAsync();
                        break;
                    }
                }
            }

            return responsetext;
        }

        /// <summary>
        /// Performs an asynchronous HTTP DELETE request to a specified Uri as an asynchronous operation
        /// </summary>
        /// <param name="uri">
        /// The Uri the request is sent to.
        /// </param>
        /// <returns>
        /// The HTTP response message which includes information contents in JSON.
        /// </returns>
        public async Task<string> DeleteAsync(string uri)
        {
            var responsetext = string.Empty;
            // Same three-attempt rule as GetAsync; only an exception from the send itself leads to
            // another try.
            for (var loop = 1; loop <= 3; loop++)
            {
                using (var client = new HttpClient())
                {
                    HttpResponseMessage result = null;
                    try
                    {
                        result = await client.DeleteAsync(uri); 
                    }
                    catch (Exception ex)
                    {
                        if (loop == 3)
                        {
                            throw;
                        }
                        // Write and continue
                        AtlasEventLog.Write(ex, AtlasEventLog.EventSource.ServerService);
                    }

                    if (result != null)
                    {
                        // An error status code throws at once without any further attempt.
                        result.EnsureSuccessStatusCode();
                        responsetext = await result.Content.ReadAsStringAsync();
                        break;
                    }
                }
            }

            return responsetext;
        }
    }
}
