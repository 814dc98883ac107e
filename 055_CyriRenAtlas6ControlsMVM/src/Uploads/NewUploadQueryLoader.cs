/*
 * Rebuilds wizard view models from a saved upload query model by overriding the factory hooks of
 * NewUploadQueryLoaderBase, resolving each data source, field and filter against entity metadata
 * from the Atlas controller. Entity lookups are cached per connection and data source name.
 * Anything whose entity or entity field can't be found is still created but flagged IsMissing,
 * with its name and label taken from the saved model. CreateField records the entity and entity
 * field of each field it makes, and CreateUploadFieldProperties reads those records, so a field
 * must pass through CreateField before its upload properties are built.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Client;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Uploads {
    public class NewUploadQueryLoader : NewUploadQueryLoaderBase {
        /// <summary>
        /// Map each NewField made by CreateField to its entity field and entity, either of which
        /// may be null; OnBuildingTemplate replaces both with empty maps.
        /// </summary>
        private Dictionary<NewField, EntityField> _fieldToEntityFieldLookup = new Dictionary<NewField, EntityField>();
        private Dictionary<NewField, Entity> _fieldToEntityLookup = new Dictionary<NewField, Entity>();
        /// <summary>
        /// Two-level cache from connection name, then data source name, to entity. Null results are
        /// cached too, so a missing entity is looked up only once per loader.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Entity>> EntityLookup = new Dictionary<string, Dictionary<string, Entity>>();

        public NewUploadQueryLoader(IAtlasController atlas) {
            Atlas = atlas;
        }
        
        private IAtlasController Atlas { get; set; }

        private EntityField GetEntityField(NewDataSource ds, string connectionName, string fieldName,
            out Entity entity) {
            var name = ds.Name;
            entity = GetEntity(connectionName, name);

            EntityField result = null;
            // With no entity, or no field of that name, the result stays null, which callers treat
            // as a missing field.
            entity?.Fields.TryGetValue(fieldName, out result);

            return result;
        }

        private Entity GetEntity(string connectionName, string dsName) {
            Entity entity;
            Dictionary<string, Entity> dictionary;
            if (!EntityLookup.TryGetValue(connectionName, out dictionary)) {
                dictionary = new Dictionary<string, Entity>();
                EntityLookup.Add(connectionName, dictionary);
            }
            if (!dictionary.TryGetValue(dsName, out entity)) {
                entity = Atlas.EntityByName(connectionName, dsName);
                dictionary.Add(dsName, entity);
            }
            return entity;
        }

        protected override void OnBuildingTemplate() {
            _fieldToEntityFieldLookup = new Dictionary<NewField, EntityField>();
            _fieldToEntityLookup = new Dictionary<NewField, Entity>();
        }

        protected override NewDataConnection CreateConnection(string connectionName) {
            // First throws InvalidOperationException when no service matches the connection name.
            return NewDataConnection.Create(Atlas.Services.First(item => item.EqualsConnection(connectionName)));
        }

        protected override NewField CreateField(NewDataSource ds, FieldOutputField field) {
            Entity entityFromDs;
            var entityField = GetEntityField(ds, ds.Query.ConnectionName, field.Name, out entityFromDs);
            var isMissing = entityField == null;
            var result = new NewField(ds, entityField);

            if (isMissing) {
                result.Name = field.Name;
                result.SystemLabel = field.GetLabel() ?? field.Name;
            }
            result.IsMissing = isMissing;
            // CustomDisplayLabel takes the saved label whether or not the field was found, while
            // SystemLabel is set here only for missing fields.
            result.CustomDisplayLabel = field.Label;

            _fieldToEntityFieldLookup.Add(result, entityField);
            _fieldToEntityLookup.Add(result, entityFromDs);
            return result;
        }

        protected override NewFilter CreateFilter(FieldString filterModel, NewDataSource ds) {
            var connectionName = ds.Query.ConnectionName;
            var fieldName = filterModel.Name;
            Entity entityFromDs;
            var entityField = GetEntityField(ds, connectionName, fieldName, out entityFromDs);
            var isMissing = entityField == null;

            NewFilter result = new NewFilter(ds, entityField);
            if (isMissing) {
                result.Name = fieldName;
                result.Label = filterModel.GetLabel() ?? result.Name;
            }
            // The pass-through flag is copied from the model whether or not the field was found.
            result.IsPassThrough = filterModel.IsPassThroughFilter;
            result.IsMissing = isMissing;

            return result;
        }

        protected override NewDataSource CreateDataSource(string connectionName, DataSource dsm) {
            var result = base.CreateDataSource(connectionName, dsm);

            var entity = GetEntity(connectionName, dsm.Name);
            // LoadDefaultFromEntity is called even when the entity is missing, so the result is
            // flagged before that call.
            result.IsMissing = entity == null;
            result.LoadDefaultFromEntity(entity);

            return result;
        }

        protected override UploadFieldProperties CreateUploadFieldProperties(
            UploadQueryTemplate uploadTemplate,
            NewField uploadField) {

            // The indexer throws KeyNotFoundException for a field not created by CreateField since
            // the last OnBuildingTemplate reset.
            EntityField entityField = _fieldToEntityFieldLookup[uploadField];
            Entity entity = _fieldToEntityLookup[uploadField];
            return UploadFieldProperties.Create(uploadTemplate, entity, entityField);
        }

        protected override List<NewField> CreateParentFieldsCallback(NewDataSource dataSource) {
            return UploadQueryTemplate.CreateParentFields(Atlas, dataSource);
        }
    }
}
