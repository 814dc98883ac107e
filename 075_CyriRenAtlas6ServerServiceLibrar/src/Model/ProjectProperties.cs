/*
 * Carries project-level settings as one data contract: the project file name, the entity, enum and
 * inherited type lists, label and generated-code locations, and two integer sequence counters.
 */
#region Using

using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
    [KnownType(typeof(EntityDefinition))]
    [KnownType(typeof(EnumDefinition))]
    public class ProjectProperties
    {
        [DataMember]
        public string LlblGenProjectFileName { get; set; }

        [DataMember]
        public IList<EntityDefinition> EntityDefinitionList { get; set; }
       
        [DataMember]
        public IList<EnumDefinition> EnumDefinitionList { get; set; }

        [DataMember]
        public IList<InheritedType> InheritedTypeList { get; set; }

        /// <summary>
        /// This property has no DataMember attribute, so the data contract serializer skips it, and
        /// a deserialized copy leaves it null.
        /// </summary>
        public string AtlasProjectFileName { get; set; }

        [DataMember]
        public string LabelsLocation { get; set; }

        [DataMember]
        public string GeneratedCodeLocation { get; set; }

        [DataMember]
        public int EnumNumberSequence { get; set; }

        [DataMember] 
        public int InheritedTypeNumberSequence { get; set; }
    }
}
