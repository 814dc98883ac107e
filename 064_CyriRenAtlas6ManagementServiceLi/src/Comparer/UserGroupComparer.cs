using System.Collections.Generic;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Comparer
{
    /// <summary>
    /// Compares by Id only, like ServiceComparer.
    /// </summary>
    public class UserGroupComparer : IEqualityComparer<UserGroup>
    {
        // User groups are equal if their IDs are equal.
        public bool Equals(UserGroup x, UserGroup y)
        {
            // Throws NullReferenceException when x is null.
            return x.Id.Equals(y.Id);
        }

        // If Equals() returns true for a pair of objects 
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(UserGroup obj)
        {
            //Get hash code for the ID field.
            return obj.Id.GetHashCode();
        }
    }
}
