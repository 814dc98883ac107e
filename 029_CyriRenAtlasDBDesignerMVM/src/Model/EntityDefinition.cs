/*
 * Data contract for one entity as kept in the project file, with an empty XML namespace.
 * LoadProjectProperties rebuilds its Fields and DefaultReportFields from the entity project XML
 * and keeps the saved Label and EntityRelationships.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas.DBDesigner.MVM.Model
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(Field))]
    [KnownType(typeof(EntityRelationship))]
    public class EntityDefinition
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<Field> Fields { get; set; }

        [DataMember]
        public Label Label { get; set; }

        [DataMember]
        public List<EntityRelationship> EntityRelationships { get; set; }

        [DataMember]
        public List<Field> DefaultReportFields { get; set; }
    }
}
