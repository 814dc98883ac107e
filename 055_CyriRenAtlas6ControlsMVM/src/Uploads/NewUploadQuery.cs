/*
 * Holds the editable state of an upload query in a wizard: its title, type, connection,
 * return-field and callback settings, metadata, and an ordered list of upload templates, each
 * wrapping a query whose fields carry upload properties. Adding a field builds its upload
 * properties from entity metadata when it has none, and AddDefaultUploadFields fills a template
 * with a default set of fields for one data source. Removing a field, or a whole data source, also
 * clears references to it held by other templates and by ReturnFieldKey, so these never point at a
 * removed field. CreateSampleUploadQuery builds a separate, fixed UploadQuery model with two
 * templates over one table.
 */
using System;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Client;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Controls.MVM.Uploads {
    public class NewUploadQuery : ViewModelBase {
        private string _returnFieldInsertLocation;
        /// <summary>
        /// Created once and never replaced; callers change the list in place through
        /// UploadTemplates.
        /// </summary>
        private readonly List<UploadQueryTemplate> _uploadTemplates = new List<UploadQueryTemplate>();
        public string Title { get; set; }

        public UploadQueryType UploadType { get; set; }

        public NewDataConnection Connection { get; set; }
        /// <summary>
        /// First template, or null when the list is empty; Template2 likewise returns the second
        /// template, or null when there are fewer than two.
        /// </summary>
        public UploadQueryTemplate Template1 {
            get {
                return UploadTemplates.Count > 0 ? UploadTemplates[0] : null;
            }
        }
        public UploadQueryTemplate Template2 {
            get {
                return UploadTemplates.Count > 1 ? UploadTemplates[1] : null;
            }
        }
        public bool IsDisableValidation { get; set; }

        public string ReturnFieldKey { get; set; }
        public string ReturnFieldInsertLocation {
            get { return _returnFieldInsertLocation; }
            // MvvmLight's Set assigns the field and raises PropertyChanged only when the value
            // actually changes; the plain auto-properties in this class raise no notification.
            set { Set(() => ReturnFieldInsertLocation, ref _returnFieldInsertLocation, value); }
        }

        public string SuccessMethodName { get; set; }

        public string FailureMethodName { get; set; }

        public List<UploadQueryTemplate> UploadTemplates {
            get { return _uploadTemplates; }
        }

        private MetaDataViewModel _metaData = new MetaDataViewModel();
        public MetaDataViewModel MetaData {
            // Recreated on demand if the backing field is ever null, so the getter never returns
            // null.
            get { return _metaData ?? (_metaData = new MetaDataViewModel()); }
        }

        /// <summary>
        /// Removes the field from the given template's query, then scans the upload fields of every
        /// template, not just the given one, and clears any ChildField equal to the removed field.
        /// </summary>
        public void RemoveField(UploadQueryTemplate template, NewField field) {
            template.Query.RemoveField(field);
            foreach (var uploadTemplate in UploadTemplates) {
                foreach (var uploadField in uploadTemplate.UploadFields) {
                    if (uploadField.UploadProperties.ChildField == field) {
                        uploadField.UploadProperties.ChildField = null;
                    }
                }
            }
            // The empty check comes first so Equals is never called on a null ReturnFieldKey; a
            // match resets the key to an empty string, not null.
            if (!string.IsNullOrEmpty(ReturnFieldKey) && ReturnFieldKey.Equals(field.Key))
                ReturnFieldKey = string.Empty;
        }

        public void AddField(IAtlasController atlas, UploadQueryTemplate template, NewField field) {
            NewQuery query = template.Query;
            // Only a field without upload properties gets new ones, built from the entity found by
            // the query's connection name and the field's data source name; existing properties
            // are kept.
            if (field.UploadProperties == null) {
                Entity entity = atlas.EntityByName(query.ConnectionName, field.DataSource.Name);
                EntityField entityField = entity.Fields[field.Name];
                field.UploadProperties = UploadFieldProperties.Create(template, entity, entityField);
            }
            query.AddField(field);
        }

        /// <summary>
        /// Picks default fields from the data source's entity, orders them, and adds each one not
        /// already selected to the template's query. Throws NullReferenceException when the entity
        /// can't be found.
        /// </summary>
        public static void AddDefaultUploadFields(IAtlasController atlas, UploadQueryTemplate uploadTemplate, NewDataSource dataSource) {
            UploadQueryTemplate newUploadTemplate = uploadTemplate;
            NewQuery newQuery = newUploadTemplate.Query;
            Entity entity = atlas.EntityByName(newQuery.ConnectionName, dataSource.Name);
            if (entity == null)
                throw new NullReferenceException("Unexpected when trying to select default fields for selected table " + dataSource.Name);

            var entityFields = new List<EntityField>();

            // Lazy defers computing the unique field names until first use, so they are computed
            // only for Update templates, and only once for the whole loop.
            var uniqueEntityFields = new Lazy<IList<string>>(() => UploadEntity.GetUniqueFields(entity).Select(f => f.GetName()).ToList());
            foreach (EntityField field in entity.Fields.Values) {
                // Update templates default to the entity's unique fields; every other type
                // defaults to its mandatory fields.
                if (newUploadTemplate.UploadType == UploadQueryType.Update) {
                    if (uniqueEntityFields.Value.Contains(field.GetName())) {
                        entityFields.Add(field);
                    }
                }
                else if (field.GetIsMandatory())
                    entityFields.Add(field);
            }

            var reportFields = entity.GroupFieldsDefault("AutoReport");
            // With no picked fields, the AutoReport group is used instead, dropping names the
            // entity doesn't have. Otherwise picked fields in AutoReport come first, in AutoReport
            // order, then the rest in entity order: picked [A, B, C] with AutoReport [C, X, A]
            // gives [C, A, B].
            if (entityFields.Count == 0)
                entityFields = reportFields.Select(f => {
                                                    EntityField entityField;
                                                    entity.Fields.TryGetValue(f.GetName(), out entityField);
                                                    return entityField;
                                               })
                                               .Where(f => f != null)
                                               .ToList();
            else {
                List<EntityField> result = new List<EntityField>();
                foreach (var autoreport in reportFields) {
                    var entityField = entityFields.FirstOrDefault(f => f.GetName().Equals(autoreport.GetName()));
                    if (entityField != null) {
                        entityFields.Remove(entityField);
                        result.Add(entityField);
                    }
                }
                result.AddRange(entityFields);
                entityFields = result;
            }

            for (int i = 0; i < entityFields.Count; i++) {
                EntityField f = entityFields[i];

                // Skips a field whose name matches an already selected field, ignoring case, so
                // calling this on a partly filled template adds no duplicates of those.
                if (newQuery.SelectedFields.All(field => !field.Name.Equals(f.GetName(), StringComparison.InvariantCultureIgnoreCase))) {
                    NewField item = new NewField(dataSource, f);
                    item.UploadProperties = UploadFieldProperties.Create(uploadTemplate, entity, f);
                    newQuery.AddField(item);
                }
            }
        }
        
        /// <summary>
        /// Builds a fixed demo model over a customer transactions table with two output columns and
        /// two filters, holding two templates, and marks it as a soft upload.
        /// </summary>
        public static UploadQuery CreateSampleUploadQuery(string title = "") {
            UploadQuery uploadQuery = new UploadQuery();
            uploadQuery.Title = title;
            ServerQuery serverQuery = new ServerQuery();
            DataSource dataSource = DataSource.Create(DataSourceType.Table, "CustTrans", "Customer Transactions");
            // Each triple gives a field's name, label and type, in that order.
            List<UploadColumn> list = new[] {
                    new [] { "AccountNum", "Customer", "String" }, 
                    new [] { "AmountMST", "Amount", "Real"  }
                }
                .Select(item => FieldOutputField.Create(dataSource, item[0], item[1], item[2]))
                .Select(item => new UploadColumn(item, 0))
                .ToList();
            // Registers each column's field in the data source's output fields under the field's
            // key.
            list.ForEach(item => dataSource.OutputFields[item.Field.Key] = item.Field);
            serverQuery.SetConnection("localhost");
            serverQuery.AddDataSource(dataSource);
            dataSource.AddFilter("AccountNum", "Customer", "=AccountNum");
            dataSource.AddFilter("CustGroup", "Customer group", "=CustGroup");
            UploadTemplate uploadTemplate = new UploadTemplate(serverQuery);
            uploadTemplate.Columns.AddRange(list);
            uploadTemplate.Query = serverQuery;
            uploadQuery.UploadTemplates.Add(uploadTemplate);
            // Both templates share the same server query and the same column objects, so a change
            // made through one is visible through the other.
            UploadTemplate uploadTemplate2 = new UploadTemplate(serverQuery);
            uploadTemplate2.Columns.AddRange(list);
            uploadTemplate2.Query = serverQuery;
            uploadQuery.UploadTemplates.Add(uploadTemplate2);
            uploadQuery.QueryType = QueryType.UploadSoft;
            return uploadQuery;
        }

        /// <summary>
        /// Children are deleted first, depth-first, before this data source's own fields and its
        /// entry in the query.
        /// </summary>
        public void DeleteDataSource(UploadQueryTemplate template, NewDataSource dataSource) {
            foreach (NewDataSource childDataSource in dataSource.ChildDataSources) {
                DeleteDataSource(template, childDataSource);
            }
            // ToList takes a snapshot, so the loop is unaffected if removing a field changes
            // dataSource.Fields.
            foreach (NewField field in dataSource.Fields.ToList()) {
                RemoveField(template, field);
            }
            template.Query.DataSources.Remove(dataSource);
        }
    }
}
