/*
 * A Session subtype that records, when it is created, the server's culture name, short date
 * pattern, long time pattern and version number as data-contract members, so a client that
 * receives it can format dates the way the server does. ServerLongTimePattern rebuilds the time
 * pattern from the culture name when the stored field is null. ServerDateTimePattern joins the
 * date and time patterns with one space.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common.Client
{
    [DataContract(Namespace="http://www.cyriren.com.au/Atlas6")]
    public class ClientSession : Session
    {
        [DataMember]
        string _serverCultureName;

        [DataMember]
        string _serverShortDatePattern;

        [DataMember]
        string _serverLongTimePattern;

        [DataMember]
        string _serverVersionNumber;

        /// <summary>
        /// serverCulture must not be null, because its Name and date-time patterns are read here.
        /// </summary>
        public ClientSession(Guid sessionId, CultureInfo serverCulture)
            : base(sessionId)
        {
            _serverCultureName = serverCulture.Name;
            _serverShortDatePattern = serverCulture.DateTimeFormat.ShortDatePattern;
            _serverLongTimePattern = serverCulture.DateTimeFormat.LongTimePattern;
            _serverVersionNumber = AtlasVersion.VersionNumber();
        }

        public string ServerCultureName
        {
            get { return _serverCultureName; }
        }

        public string ServerShortDatePattern
        {
            get { return _serverShortDatePattern; }
        }

        public string ServerLongTimePattern
        {
            get
            { 
                // When the field is null, for example after deserializing a payload that lacks it,
                // the pattern is rebuilt from the culture name and cached. If the culture cannot
                // be created, the failure is logged and null is returned, so the next read tries
                // again.
                if (_serverLongTimePattern == null)
                {
                    try
                    {
                        return _serverLongTimePattern = new CultureInfo(ServerCultureName).DateTimeFormat.LongTimePattern;
                    }
                    catch
                    {
                        AtlasEventLog.Write(string.Format("ClientSession.ServerLongTimePattern. Cannot get CultureInfo for '{0}'.", ServerCultureName), 
                            System.Diagnostics.EventLogEntryType.Information, AtlasEventLog.EventSource.Atlas6);
                    }
                }
                return _serverLongTimePattern;
            }
        }

        public string ServerDateTimePattern
        {
            // For example, "d/MM/yyyy" and "h:mm:ss tt" give "d/MM/yyyy h:mm:ss tt". A null part
            // is formatted as an empty string.
            get { return string.Format("{0} {1}", ServerShortDatePattern, ServerLongTimePattern); }
        }

        public string ServerVersionNumber
        {
            get { return _serverVersionNumber; }
        }
    }
}
