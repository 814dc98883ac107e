/*
 * Answers table access questions for a user session by comparing an Axapta rights level against
 * fixed thresholds, and checks whether a company is accessible. Each Can* method gets the rights
 * once through GetUserRights. GetUserRights first looks in the session's cache, keyed by company
 * and table. On a miss it asks Axapta's DictTable and stores the answer, so later checks for the
 * same pair skip the Axapta call.
 */
namespace CyriRen.Atlas40.AtlasServerServiceLibrary.Security
{
#region Using
using Microsoft.Dynamics.BusinessConnectorNet;
using System;
using CyriRen.Atlas40.AtlasCommon;
#endregion
internal static class AxaptaSecurity
{

    public const string INSUFFICIENT_RIGHTS_ERROR_MSG = "Insufficient access rights to perform the operation.";
    /// <summary>
    /// The four levels form an ordered scale, and each check passes at its level or above. Rights
    /// of 3 allow read, update and insert but not replace.
    /// </summary>
    private const int READ_ONLY_ACCESS = 1;
    private const int UPDATE_ACCESS = 2;
    private const int INSERT_ACCESS = 3;
    private const int REPLACE_ACCESS = 4;

    internal static bool CanRead(Axapta axapta, AxServerSession userSession, string company, int tableId)
    {
        return AxaptaSecurity.CanRead(GetUserRights(axapta,
                                                    userSession,
                                                    company,
                                                    tableId));
    }
    private static bool CanRead(int rights)
    {
        return rights >= READ_ONLY_ACCESS;
    }

    internal static bool CanUpdate(Axapta axapta, AxServerSession userSession, string company, int tableId)
    {
        return AxaptaSecurity.CanUpdate(GetUserRights(axapta,
                                                      userSession,
                                                      company,
                                                      tableId));
    }
    private static bool CanUpdate(int rights)
    {
        return rights >= UPDATE_ACCESS;
    }

    internal static bool CanInsert(Axapta axapta, AxServerSession userSession, string company, int tableId)
    {
        return AxaptaSecurity.CanInsert(GetUserRights(axapta,
                                                      userSession,
                                                      company,
                                                      tableId));
    }
    private static bool CanInsert(int rights)
    {
        return rights >= INSERT_ACCESS;
    }

    internal static bool CanReplace(Axapta axapta, AxServerSession userSession, string company, int tableId)
    {
        return AxaptaSecurity.CanReplace(GetUserRights(axapta,
                                                       userSession,
                                                       company,
                                                       tableId));
    }
    private static bool CanReplace(int rights)
    {
        return rights >= REPLACE_ACCESS;
    }

    private static int GetUserRights(Axapta axapta, AxServerSession userSession, string company, int tableId)
    {
        // The company argument only keys the cache; the Axapta lookup below takes the table Id
        // alone.
        Nullable<int> cachedRights = userSession.GetUserRights(company, tableId);

        if (!cachedRights.HasValue)
        {
            cachedRights = AxaptaSecurity.GetUserRights(axapta, tableId);
            userSession.UpdateUserRights(company,
                                         tableId,
                                         cachedRights.Value);
        }

        return cachedRights.Value;
    }
    private static int GetUserRights(Axapta axapta, int tableId)
    {
        // A DictTable object is created for the table and disposed once its rights method has
        // returned.
        using (AxaptaObject ao = axapta.CreateAxaptaObject("DictTable", tableId))
        {
            return (int)ao.Call("rights");
        }
    }

    internal static bool HasCompanyAccess(Axapta axapta, string company)
    {
        // The decision is left to the xDataArea class's checkAccessible method, and the result is
        // not cached.
        return (bool)axapta.CallStaticClassMethod("xDataArea", "checkAccessible", company);
    }

}
}
