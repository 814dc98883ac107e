/*
 * Root data contract for a designer project, holding the entity, enum and inherited type lists,
 * the file and output locations, and the enum and inherited type sequence counters.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM.Model
{
    [DataContract(Namespace = "")]
    [KnownType(typeof (EntityDefinition))]
    [KnownType(typeof (EnumDefinition))]
    public class ProjectProperties
    {
        [DataMember] public string LlblGenProjectFileName { get; set; }

        [DataMember] public IList<EntityDefinition> EntityDefinitionList { get; set; }

        [DataMember] public IList<EnumDefinition> EnumDefinitionList { get; set; }

        [DataMember] public IList<InheritedType> InheritedTypeList { get; set; }

        /// <summary>
        /// Not a DataMember, so the serializer neither writes nor restores this file name.
        /// </summary>
        public string AtlasProjectFileName { get; set; }
        [DataMember] public string LabelsLocation { get; set; }
        [DataMember] public string GeneratedCodeLocation { get; set; }
        [DataMember] public int EnumNumberSequence { get; set; }
        [DataMember] public int InheritedTypeNumberSequence { get; set; }
    }
}
