/*
 * Holds a session's server facts so clients can parse and format dates the way the server does.
 * The constructor copies the culture name, short date pattern, long time pattern and version from
 * the server side, and the data contract members carry them to the client. ServerLongTimePattern
 * rebuilds its value from the culture name when it arrived as null, and ServerDateTimePattern
 * joins the two patterns.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace CyriRen.Atlas40.AtlasCommon.Client
{
    /// <summary>
    /// Only the fields marked as data members are serialized, so the client gets these four values
    /// and not a CultureInfo object.
    /// </summary>
    [DataContract]
    public class ClientSession : Session
    {
        // These members describe the server (location, culture)
        // Used by the client (e.g. for culture-specific parse/format)
        [DataMember
        ]
        private string _serverCultureName;
        [DataMember
        ]
        private string _serverShortDatePattern;
        [DataMember
        ]
        private string _serverLongTimePattern;
        [DataMember
        ]
        private string _serverVersionNumber;

        /// <summary>
        /// Session initialisation.
        /// Client objects may hold reference to this info.
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="language"></param>
        public ClientSession(Guid sessionId, CultureInfo serverCulture, string language)
            : base(sessionId, language)
        {
            // A null serverCulture throws a NullReferenceException here, before any field is set.
            _serverCultureName = serverCulture.Name;
            _serverShortDatePattern = serverCulture.DateTimeFormat.ShortDatePattern;
            _serverLongTimePattern = serverCulture.DateTimeFormat.LongTimePattern;
            // The version is read when the session is built, so it reflects the side that created
            // it.
            _serverVersionNumber = AtlasVersion.VersionNumber();
        }
        /// <summary>
        /// Server culture
        /// </summary>
        public string ServerCultureName
        {
            get
            {
                return _serverCultureName;
            }
        }

        /// <summary>
        /// Server date pattern
        /// </summary>
        public string ServerShortDatePattern
        {
            get
            {
                return _serverShortDatePattern;
            }
        }

        public string ServerLongTimePattern
        {
            get
            {
                // A null here means the deserialized session had no long time pattern, so it is
                // rebuilt from the culture name and cached for later calls.
                if (_serverLongTimePattern == null)
                {
                    CultureInfo info;

                    try
                    {
                        info = new CultureInfo(this.ServerCultureName);
                        _serverLongTimePattern = info.DateTimeFormat.LongTimePattern;
                    }
                    catch
                    {
                        // If the culture cannot be built, the failure is only logged and the
                        // property returns null.
                        AtlasEventLog.Write(String.Format("ClientSession.ServerLongTimePattern. Cannot get CultureInfo for '{0}'.",
                                                                this.ServerCultureName));
                    }
                }
                return _serverLongTimePattern;
            }
        }

        /// <summary>
        /// Server date and time pattern
        /// </summary>
        public string ServerDateTimePattern
        {
            get
            {
                // For en-US this gives "M/d/yyyy h:mm:ss tt"; a null long time pattern formats as
                // empty, leaving the date pattern plus a trailing space.
                return string.Format("{0} {1}", this.ServerShortDatePattern, this.ServerLongTimePattern);
            }
        }

        /// <summary>
        /// Server Version Number (AtlasCommon version)
        /// </summary>
        public string ServerVersionNumber
        {
            get
            {
                return _serverVersionNumber;
            }
        }
    }
}
