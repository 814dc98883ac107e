/*
 * Maps the two remember flags of a logon credential onto the integer of the matching
 * UserExperience value.
 */
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Client.MVM
{
    internal class ClientHelperMethod
    {
        public static int AccSecurityFlagIndexConverter(LogonCredential logonCredential)
        {
            // Both flags true gives RememberBoth; only the user name gives RememberUserName; any
            // other pair, including a remembered password without a user name, gives
            // RememberNothing.
            return logonCredential.RememberPassword && logonCredential.RememberUserName ? (int)UserExperience.RememberBoth
                : (!logonCredential.RememberPassword && logonCredential.RememberUserName ? (int)UserExperience.RememberUserName
                    : (int)UserExperience.RememberNothing);
        }
    }
}
