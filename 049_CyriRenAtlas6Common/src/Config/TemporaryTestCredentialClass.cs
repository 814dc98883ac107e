/*
 * Builds a fixed set of sample logon credentials keyed by service id, with one factory method per
 * data platform. Each factory call creates a new LogonCredential. Factories that set a password
 * encrypt it with DPAPI, using the user key and the shared entropy string, so the values match the
 * form in which ClientConfig stores passwords. The class has no access modifier, so it is internal
 * to its assembly.
 */
using CyriRen.Atlas6.Common.PCL;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.Config
{
    class TemporaryTestCredentialClass
    {
        /// <summary>
        /// ClientConfig uses the same entropy value, and ClientConfig.Load can decrypt these
        /// passwords only while the two stay equal.
        /// </summary>
        private const string STR_DPAPI_ENTROPY = "F53880248EF54e66";

        /// <summary>
        /// Each entry calls its factory twice, once for the key and once for the value. ServiceId
        /// is a fixed GUID literal, so the two agree, but any password is encrypted separately in
        /// each call. The collection initializer throws ArgumentException if two entries share a
        /// key.
        /// </summary>
        public static Dictionary<Guid, LogonCredential> TemporaryTestCredentialDitDictionary()
        {
            return new Dictionary<Guid, LogonCredential> {
                {AxCredential().ServiceId, AxCredential()},
                {AxR2Credential().ServiceId, AxR2Credential()},
                {MsSqlCredential().ServiceId, MsSqlCredential()},
                {MySqlCredential().ServiceId, OraCredential()},
                {CrmOnlineCredential().ServiceId, CrmOnlineCredential()}       
            };
        }

        public static LogonCredential CrmOnlineCredential()
        {
            // Encryption runs inside the factory, so the ciphertext is bound to the Windows user
            // running the call.
            return new LogonCredential
            {
                UserName = "crm.user@tenant.example",
                Password = DPAPI.Encrypt(DPAPI.KeyType.UserKey, "CRM_PASSWORD_PLACEHOLDER", STR_DPAPI_ENTROPY),
                ServiceDataPlatform = DataPlatform.CRMOnline,
                ServiceId = new Guid("14fca936-92ca-4692-87b1-da5dfc202266"),
            };
        }

        public static LogonCredential AxCredential()
        {
            // User name, domain and password are all empty, so only the platform and the fixed
            // ServiceId distinguish this credential.
            return new LogonCredential
            {
                UserName = string.Empty,
                Domain = string.Empty,
                Password = string.Empty,
                ServiceDataPlatform = DataPlatform.XOrgAXr2C5,
                ServiceId = new Guid("c0872534-c5e3-4ecd-8d69-20ae66a7ee01"),
            };
        }

        public static LogonCredential AxR2Credential()
        {
            // Differs from AxCredential only in its platform and the last digit of its ServiceId.
            return new LogonCredential
            {
                UserName = string.Empty,
                Domain = string.Empty,
                Password = string.Empty,
                ServiceDataPlatform = DataPlatform.XOrgAXr2R6,
                ServiceId = new Guid("c0872534-c5e3-4ecd-8d69-20ae66a7ee02"),
            };
        }

        public static LogonCredential MsSqlCredential()
        {
            return new LogonCredential
            {
                UserName = string.Empty,
                Domain = string.Empty,
                Password = string.Empty,
                ServiceDataPlatform = DataPlatform.MsSql,
                ServiceId = new Guid("d43853be-01c1-4187-a83b-36fe481878fc"),
            };
        }

        public static LogonCredential MySqlCredential()
        {
            return new LogonCredential
            {
                UserName = "A6FullPerm",
                Domain = string.Empty,
                Password = DPAPI.Encrypt(DPAPI.KeyType.UserKey, "DB_PASSWORD_PLACEHOLDER", STR_DPAPI_ENTROPY),
                ServiceDataPlatform = DataPlatform.MySql,
                ServiceId = new Guid("d43853be-01c1-4187-a83b-36fe481878fb"),
            };
        }

        public static LogonCredential OraCredential()
        {
            return new LogonCredential
            {
                UserName = "A6FullPerm",
                Domain = string.Empty,
                Password = DPAPI.Encrypt(DPAPI.KeyType.UserKey, "DB_PASSWORD_PLACEHOLDER", STR_DPAPI_ENTROPY),
                ServiceDataPlatform = DataPlatform.Oracle,
                ServiceId = new Guid("d43853be-01c1-4187-a83b-36fe481878fb"),
            };
        }
    }
}
