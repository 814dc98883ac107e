/*
 * Serializable user group holding a name, its member users and five feature flags, with an
 * identifier fixed when the group is built.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace CyriRen.Atlas6.ManagementServiceLibrary.Shared
{
    [DataContract(Namespace = Constants.Namespace)]
    public class UserGroup
    {

        /// <summary>
        /// Passing no id, or Guid.Empty, generates a new Guid, so every group built in code gets a
        /// non-empty Id; any other supplied id is kept.
        /// </summary>
        public UserGroup(Guid id = default(Guid))
        {
            if (id == Guid.Empty)
                id = Guid.NewGuid();

            Id = id;
        }

        #region PROPERTIES
        /// <summary>
        /// The private setter stops callers from changing Id after construction, while the
        /// serializer still fills it as a data member.
        /// </summary>
        [DataMember]
        public Guid Id { get; private set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Not initialized here, so Users stays null until it is assigned.
        /// </summary>
        [DataMember]
        public List<User> Users { get; set; }

        [DataMember]
        public bool Upload { get; set; }

        [DataMember]
        public bool Excel { get; set; }

        [DataMember]
        public bool Word { get; set; }

        [DataMember]
        public bool PowerPoint { get; set; }

        [DataMember]
        public bool Outlook { get; set; }


        #endregion
    }
}
