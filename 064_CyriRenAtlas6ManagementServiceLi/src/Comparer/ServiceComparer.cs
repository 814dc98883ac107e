using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.ServiceType;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared.Comparer
{
    /// <summary>
    /// Compares by Id only; other fields are ignored, so services with the same Id collapse in sets
    /// and Distinct.
    /// </summary>
    public class ServiceComparer : IEqualityComparer<Service>
    {
        // Services are equal if their IDs are equal.
        public bool Equals(Service x, Service y)
        {
            // Throws NullReferenceException when x is null; null arguments are not handled.
            return x.Id.Equals(y.Id);
        }

        // If Equals() returns true for a pair of objects 
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(Service obj)
        {
            //Get hash code for the ID field.
            return obj.Id.GetHashCode();
        }
    }
}
