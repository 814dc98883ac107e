/*
 * Abstract base for serializable sessions, giving each one a Guid identity and a language setting
 * that travel through DataContract serialization.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using CyriRen.Atlas40.AtlasCommon.Client;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.LicensingContracts;
using CyriRen.Atlas40.LicensingProxy;

namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Declares ClientSession, LicenseSession and GregorianCalendar so that data declared as
    /// Session can be deserialized into them.
    /// </summary>
    [KnownType(typeof (GregorianCalendar))]
    [KnownType(typeof (ClientSession))]
    [KnownType(typeof(LicenseSession))]
    [DataContract]
    public abstract class Session
    {
        /// <summary>
        /// Private and readonly but still a DataMember, so the id is written out and restored on
        /// read.
        /// </summary>
        [DataMember]
        private readonly Guid _id;
        [DataMember]
        public string Language { get; set; }
        protected Session()
        {
            _id = Guid.NewGuid();
        }

        protected Session(Guid sessionId, string language)
        {
            _id = sessionId;
            Language = language;
        }

        public Guid Id
        {
            get { return _id; }
        }
    }
}
