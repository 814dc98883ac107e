/*
 * Serializable user record holding name fields, with a computed login string that joins user and
 * domain.
 */
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared
{
    [DataContract(Namespace = Constants.Namespace)]
    public class User
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string DomainName { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// Not a DataMember, so it is rebuilt from UserName and DomainName after deserialization.
        /// </summary>
        public string UserNameWithDomain
        {
            get
            {
                // For example, UserName "admin" with DomainName "example" gives "admin@example"; a
                // null or empty domain returns UserName alone, which may itself be null.
                if (!string.IsNullOrEmpty(DomainName))
                    return string.Format("{0}@{1}", UserName, DomainName);
                else
                    return UserName;
            }
        }

        public override string ToString()
        {
            return UserNameWithDomain;
        }
    }
}
