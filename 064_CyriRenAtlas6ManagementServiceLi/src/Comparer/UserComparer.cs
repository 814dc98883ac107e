using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Comparer
{
    /// <summary>
    /// Identity is the user name with domain compared case-insensitively under the invariant
    /// culture.
    /// </summary>
    public class UserComparer : IEqualityComparer<User>
    {
        // Users are equal if their names with domain are equal, ignoring case.
        public bool Equals(User x, User y)
        {
            // Throws when x or y is null; a null name is treated as empty, as in GetHashCode.
            return string.Equals(x.UserNameWithDomain ?? string.Empty, y.UserNameWithDomain ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
        }

        // If Equals() returns true for a pair of objects 
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(User obj)
        {
            //Get hash code for the user name with domain, ignoring case.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.UserNameWithDomain ?? string.Empty);
        }
    }
}
