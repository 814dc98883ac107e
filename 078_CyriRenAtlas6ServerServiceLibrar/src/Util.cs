/*
 * Helpers for OData client work: one spots raw label references by a leading "@", the other turns
 * a failed request's JSON response body into one readable message, trying an OData "error" object
 * first and then flat "Message"/"ExceptionMessage" properties.
 */
using Microsoft.OData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Simple.OData.Client;
using System;

namespace CyriRen.Atlas6.ServerServiceLibrary.OData
{
    internal static class Util
    {
        internal static bool IsRawLabel(string rawLabel)
        {
            // A null argument throws NullReferenceException; an empty string returns false.
            return rawLabel.StartsWith("@");
        }

        internal static string ExtractAx7ErrorMessage(WebRequestException ex)
        {
            string strOdataError = null;
            // The response body must be a JSON object, or JObject.Parse throws before any message
            // is built.
            var responseObject = JObject.Parse(ex.Response);
            var odataError = responseObject["error"];

            // Without an "error" property the body is read as a flat object: "Message" alone gives
            // its text, and with both present, "Bad request" and "Null ref" give "Bad request
            // Exception Message: Null ref".
            if (odataError == null)
            {
                if (responseObject["Message"] != null)
                {
                    strOdataError = responseObject["Message"].ToString();
                }

                if (responseObject["ExceptionMessage"] != null)
                {
                    strOdataError = strOdataError == null
                        ? responseObject["ExceptionMessage"].ToString()
                        : string.Format(
                            "{0} Exception Message: {1}",
                            strOdataError,
                            responseObject["ExceptionMessage"].ToString());
                }
            }
            else
            {
                // The "error" value is deserialized as an ODataError, and only its inner error's
                // message is returned, not the top-level message.
                strOdataError = JsonConvert
                    .DeserializeObject<Microsoft.OData.ODataError>(odataError.ToString())
                    .InnerError
                    .Message;
            }

            // The fixed text is used only when neither shape produced a message.
            return strOdataError == null ? "An error has occurred. Please review the event logs in the Windows event viewer on the server." : strOdataError;
        }

    }
}
