/*
 * Answers whether the current Axapta user may read, update, insert or replace records of a query
 * data source, and whether a company is accessible. Each data source check gets a numeric rights
 * level from GetUserRights and compares it against a fixed threshold. GetUserRights looks in the
 * per-session cache first and asks Axapta only on a miss.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using Microsoft.Dynamics.BusinessConnectorNet;


namespace CyriRen.Atlas6.ServerServiceLibrary.AX.Security
{
    static class AxaptaSecurity
    {
        #region ~

        public const string INSUFFICIENT_RIGHTS_ERROR_MSG = "Insufficient access rights to perform the operation.";

        /// <summary>
        /// Rights levels are ordered, so each check is a threshold. A level of 3 passes CanRead,
        /// CanUpdate and CanInsert but fails CanReplace, and 0 or any negative level fails all
        /// four.
        /// </summary>
        private const int READ_ONLY_ACCESS = 1;
        private const int UPDATE_ACCESS = 2;
        private const int INSERT_ACCESS = 3;
        private const int REPLACE_ACCESS = 4;

        #endregion ~

        internal static bool CanRead(Axapta axapta, AxServerSession userSession, string company, DataSource datasource)
        {
            return CanRead(GetUserRights(axapta, userSession, company, datasource));
        }

        private static bool CanRead(int rights)
        {
            return rights >= READ_ONLY_ACCESS;
        }

        internal static bool CanUpdate(Axapta axapta, AxServerSession userSession, string company, DataSource datasource)
        {
            return CanUpdate(GetUserRights(axapta, userSession, company, datasource));
        }

        private static bool CanUpdate(int rights)
        {
            return rights >= UPDATE_ACCESS;
        }

        internal static bool CanInsert(Axapta axapta, AxServerSession userSession, string company, DataSource dataSource)
        {
            return CanInsert(GetUserRights(axapta, userSession, company, dataSource));
        }

        private static bool CanInsert(int rights)
        {
            return rights >= INSERT_ACCESS;
        }

        internal static bool CanReplace(Axapta axapta, AxServerSession userSession, string company, DataSource datasource)
        {
            return CanReplace(GetUserRights(axapta, userSession, company, datasource));
        }

        private static bool CanReplace(int rights)
        {
            return rights >= REPLACE_ACCESS;
        }

        /// <summary>
        /// Gets the user rights for the specified data source.
        /// </summary>
        /// <param name="axapta">The Axapta object.</param>
        /// <param name="userSession">The user session caching the rights.</param>
        /// <param name="company">The company.</param>
        /// <param name="dataSource">The datasource.</param>
        /// <returns></returns>
        private static int GetUserRights(Axapta axapta, AxServerSession userSession, string company, DataSource dataSource)
        {
            // A null result means this company and data source id pair has not yet been looked up
            // in this session.
            int? rights = userSession.GetUserRights(company, dataSource.Id);

            if (!rights.HasValue)
            {
                rights = GetUserRights(axapta, dataSource);

                // Storing the Axapta answer lets later checks for the same company and data source
                // skip the round trip; the Axapta lookup itself does not take the company.
                userSession.UpdateUserRights(company, dataSource.Id, rights.Value);
            }

            return rights.Value;
        }

        private static int GetUserRights(Axapta axapta, DataSource datasource)
        {
            int rights;

            // AX 2012, R2 and R3 resolve table rights by table name through the SecurityRights
            // class; every other platform version asks a DictTable built from the table id.
            if (AtlasServerService.Version() == DataPlatform.Ax2012 || AtlasServerService.Version() == DataPlatform.Ax2012R2 || AtlasServerService.Version() == DataPlatform.Ax2012R3)
            {
                // The using blocks dispose the AxaptaObject handles once the rights value has been
                // read and cast to int.
                using (AxaptaObject securityRights = (AxaptaObject)axapta.CallStaticClassMethod("SecurityRights", "construct"))
                {
                    rights = (int)securityRights.Call("tableAccessRight", datasource.Name);
                }
            }
            else
            {
                using (AxaptaObject dictTable = axapta.CreateAxaptaObject("DictTable", datasource.Id))
                {
                    rights = (int)dictTable.Call("rights");
                }
            }

            return rights;
        }

        /// <summary>
        /// Checks whether the specified company can be accessed by the current interface user.
        /// </summary>
        /// <param name="axapta">The Axapta object.</param>
        /// <param name="company">The company.</param>
        /// <returns><c>true</c> if the company is accessible; otherwise, <c>false</c>.</returns>
        internal static bool HasCompanyAccess(Axapta axapta, string company)
        {
            return (bool)axapta.CallStaticClassMethod("xDataArea", "checkAccessible", company);
        }
    }
}
