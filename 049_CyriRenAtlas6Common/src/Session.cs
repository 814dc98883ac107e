/*
 * An abstract base for data-contract sessions identified by a Guid. KnownType lets serialized
 * ClientSession, LicenseSession or GregorianCalendar data be read back where a Session is
 * expected.
 */
using System;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.Client;
using CyriRen.Atlas6.Common.LicensingUtilities;

namespace CyriRen.Atlas6.Common
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(ClientSession))]
    [KnownType(typeof(LicenseSession))]
    [KnownType(typeof (System.Globalization.GregorianCalendar))]
    public abstract class Session
    {
        /// <summary>
        /// Serialized even though it is private and readonly.
        /// </summary>
        [DataMember]
        private readonly Guid _id;

        protected Session()
        {
            _id = Guid.NewGuid();
        }

        protected Session(Guid sessionId)
        {
            _id = sessionId;
        }
        public Guid Id
        {
            get { return _id; }
        }
    }
}
