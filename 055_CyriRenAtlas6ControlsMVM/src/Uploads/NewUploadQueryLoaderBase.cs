/*
 * Turns a stored upload query into a NewUploadQuery view model, with one UploadQueryTemplate per
 * stored template and each template holding its own rebuilt query. Load checks the template counts
 * and then, for each template, rebuilds the query's data sources, filters and fields with
 * LoadServerQuery. It then configures one upload field per distinct column field with
 * BuildUploadColumn. Parent-field, child-field and start-date links are recorded as deferred
 * actions, which run only after every template has been added. Subclasses supply the connections,
 * fields, filters and field properties through the abstract factory methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads
{


    public abstract class NewUploadQueryLoaderBase

    {


        /// <summary>
        /// Maps each stored output field to the NewField built for it. The map is recreated at the
        /// start of each template in Load, filled by LoadServerQuery, and read when columns are
        /// matched to fields.
        /// </summary>
        private Dictionary<FieldOutputField, NewField> _outputFieldToFieldLookup;

        /// <summary>
        /// Runs once per template, after the field map is reset and before that template's query is
        /// rebuilt.
        /// </summary>
        protected abstract void OnBuildingTemplate();

        protected abstract NewDataConnection CreateConnection(string connectionName);

        protected abstract NewField CreateField(NewDataSource ds, FieldOutputField field);

        protected abstract NewFilter CreateFilter(FieldString filterModel, NewDataSource ds);

        protected abstract UploadFieldProperties CreateUploadFieldProperties(UploadQueryTemplate uploadTemplate, NewField uploadField);

        /// <summary>
        /// Passed as the callback to GetParentFields in the deferred parent-field lookup.
        /// </summary>
        protected abstract List<NewField> CreateParentFieldsCallback(NewDataSource dataSource);

        /// <summary>
        /// Builds the view model in three stages: top-level settings, then each template in order,
        /// then every deferred action in a final pass. The final pass means a deferred action sees
        /// all templates, not only those built before it.
        /// </summary>
        public NewUploadQuery Load(UploadQuery uploadQuery)
        {



            if (uploadQuery == null)

            {

                throw new NullReferenceException("Upload Query cannot be null");

            }

            // A journal upload needs exactly two templates, for example header and line. Every
            // other type only needs at least one, so extra templates pass the next check.
            if (uploadQuery.QueryType == QueryType.JournalUpload && uploadQuery.UploadTemplates.Count != 2)

            {

                throw new IndexOutOfRangeException("A journal upload query must have exactly 2 templates (header and line)");

            }

            if (uploadQuery.UploadTemplates.Count < 1)

            {

                throw new IndexOutOfRangeException("A main table upload query must have exactly 1 template");

            }



            // The query-level connection comes from the first template only, and its name is
            // passed to CreateConnection.
            IDataConnection contextConnection = uploadQuery.UploadTemplates.First().Query.DataConnection;



            if (contextConnection == null)

            {

                throw new NullReferenceException("Upload template's data connection cannot be null");

            }



            NewUploadQuery newUploadQuery = new NewUploadQuery();



            // Without stored metadata, only the plain Instructions text is carried over.
            if (uploadQuery.MetaData == null)

            {

                newUploadQuery.MetaData.Instructions = uploadQuery.Instructions;

            }

            else

            {

                newUploadQuery.MetaData.Load(uploadQuery.MetaData);

            }

            newUploadQuery.IsDisableValidation = uploadQuery.IsDisableValidation;

            newUploadQuery.SuccessMethodName = uploadQuery.SuccessMethodName;

            newUploadQuery.FailureMethodName = uploadQuery.FailureMethodName;

            newUploadQuery.ReturnFieldKey = uploadQuery.ReturnFieldKey;

            newUploadQuery.ReturnFieldInsertLocation = uploadQuery.ReturnFieldInsertLocation;

            newUploadQuery.UploadType = GetViewModelType(uploadQuery.QueryType);



            newUploadQuery.Title = uploadQuery.Title;

            newUploadQuery.Connection = CreateConnection(contextConnection.Name);



            // Keyed by each newly built template, so each template's deferred actions later run
            // against that same template.
            Dictionary<UploadQueryTemplate, List<Action<UploadQueryTemplate>>> postCreateActions = new Dictionary<UploadQueryTemplate, List<Action<UploadQueryTemplate>>>();



            for (int uploadTemplateIndex = 0; uploadTemplateIndex < uploadQuery.UploadTemplates.Count; uploadTemplateIndex++)

            {

                // Reset for each template, so columns can only resolve to fields of the current
                // template's own query.
                _outputFieldToFieldLookup = new Dictionary<FieldOutputField, NewField>();

                OnBuildingTemplate();

                UploadTemplate template = uploadQuery.UploadTemplates[uploadTemplateIndex];

                List<Action<UploadQueryTemplate>> queryPostCreateActions = new List<Action<UploadQueryTemplate>>();

                UploadQueryTemplate newUploadTemplate = new UploadQueryTemplate(LoadServerQuery(template.Query)) { UploadType = newUploadQuery.UploadType };

                // Every template after the first gets newUploadQuery.Template1 as its parent.
                if (uploadTemplateIndex > 0)

                {

                    newUploadTemplate.ParentTemplate = newUploadQuery.Template1;

                }



                // Columns that share an output field become a single upload field. The indexer
                // throws KeyNotFoundException if a column's field is not an output field of this
                // template's query.
                foreach (IGrouping<FieldOutputField, UploadColumn> colGrp in template.Columns.GroupBy(col => col.Field))

                {

                    FieldOutputField fieldKey = colGrp.Key;

                    NewField uploadField = _outputFieldToFieldLookup[fieldKey];

                    List<UploadColumn> cols = colGrp.ToList();

                    BuildUploadColumn(newUploadTemplate, uploadField, cols, queryPostCreateActions);

                    newUploadTemplate.UploadFields.Add(uploadField);

                }

                postCreateActions.Add(newUploadTemplate, queryPostCreateActions);

                newUploadQuery.UploadTemplates.Add(newUploadTemplate);



                // For Update, a filter is dropped when its criteria starts with "=", it names a
                // field of the same data source, that field is unique, and the field's upload
                // value equals the criteria text. For example, criteria "=A1" on a unique field
                // whose value is "=A1" is removed.
                if (uploadQuery.QueryType == QueryType.Update)

                {

                    // remove redundant filters

                    IList<NewFilter> sourceFilters = newUploadTemplate.Query.DataSources.SelectMany(ds => ds.Filters).ToList(); //copy- to avoid deleting from the target list

                    foreach (NewFilter sourceFilter in sourceFilters)

                    {

                        if (!sourceFilter.Criteria.StartsWith("="))

                        {

                            continue;

                        }

                        NewDataSource ds = sourceFilter.DataSource;

                        var sourceField = ds.GetField(sourceFilter.Name);

                        if (sourceField == null)

                        {

                            continue;

                        }



                        if (sourceField.UploadProperties.IsUnique && sourceField.UploadProperties.Value.Value.Equals(sourceFilter.Criteria))

                        {

                            ds.Filters.Remove(sourceFilter); //no need for this filter, since this is the same as the unique field on upload

                        }

                    }





                }



            }



            // Runs after the template loop, so parent and child field lookups can reach templates
            // added later in the loop.
            foreach (KeyValuePair<UploadQueryTemplate, List<Action<UploadQueryTemplate>>> postCreateAction in postCreateActions)

            {

                UploadQueryTemplate newUploadTemplate = postCreateAction.Key;

                foreach (Action<UploadQueryTemplate> queryPostCreateAction in postCreateAction.Value)

                {

                    queryPostCreateAction(newUploadTemplate);

                }

            }



            return newUploadQuery;



        }



        /// <summary>
        /// Rebuilds a stored query in two passes. The first pass creates and links the data
        /// sources; the second adds their filters and fields. The second pass also records each
        /// field in the shared field map.
        /// </summary>
        private NewQuery LoadServerQuery(IServerQuery serverModel)

        {

            var newQuery = new NewQuery();

            string connectionName = serverModel.DataConnection.Name;

            newQuery.Connection = CreateConnection(connectionName);

            Dictionary<DataSource, NewDataSource> newDsListLookup = new Dictionary<DataSource, NewDataSource>();

            // Parents are looked up only among data sources already added in this loop, so each
            // parent has to appear before its children in DataSourcesList.
            foreach (DataSource mds in serverModel.DataSourcesList)

            {

                NewDataSource newDataSource = CreateDataSource(connectionName, mds);

                if (!string.IsNullOrEmpty(mds.ParentFieldDataSourceKey))

                {

                    NewDataSource parentDs = newQuery.GetDataSource(mds.ParentFieldDataSourceKey); //get parent content DS

                    newDataSource.ParentFieldName = mds.ParentFieldName;

                    newDataSource.RelatedFieldName = mds.RelatedFieldName;

                    NewDataSource parentDataUsage = newQuery.GetDataSource(parentDs.Key);

                    newDataSource.ParentDataSource = parentDataUsage;

                    parentDataUsage.ChildDataSources.Add(newDataSource);

                }



                newQuery.AddDataSource(newDataSource);

                // Lets the second pass find the new data source for each stored one. Adding the
                // same stored data source twice throws.
                newDsListLookup.Add(mds, newDataSource);



            }



            foreach (DataSource ds in serverModel.DataSourcesList)

            {



                NewDataSource newDs = newDsListLookup[ds];



                // Only range fields of type FieldString become filters. A RefersTo link takes
                // precedence over the value, and a null value becomes an empty criteria.
                foreach (FieldString fieldFilter in ds.RangeFields.Values.OfType<FieldString>())

                {

                    NewFilter newFilter = CreateFilter(fieldFilter, newDs);

                    newFilter.Criteria = fieldFilter.HasRefersTo() ? fieldFilter.GetRefersTo() : (fieldFilter.Value ?? "").ToString();

                    newDs.AddFilter(newFilter);

                }



                foreach (FieldOutputField outputField in ds.OutputFields.Values)

                {

                    NewField newField = CreateField(newDs, outputField);

                    newDs.Fields.Add(newField);

                    // A stored output field that appears twice makes Add throw.
                    _outputFieldToFieldLookup.Add(outputField, newField);

                }

            }



            return newQuery;



        }



        /// <summary>
        /// Configures one upload field from its group of columns. The flags, metadata and
        /// value-type branch come from the first column alone; the other columns are used only in
        /// the multi-column branch. The branches are checked in a fixed order: parent field, child
        /// field, incremental, multi-column, calculation query, then plain value.
        /// </summary>
        private void BuildUploadColumn(UploadQueryTemplate uploadTemplate, NewField uploadField, List<UploadColumn> uploadColumns, List<Action<UploadQueryTemplate>> postBuildActions)

        {

            UploadColumn uploadColumn = uploadColumns[0];

            UploadFieldProperties uploadProperties = CreateUploadFieldProperties(uploadTemplate, uploadField);

            uploadProperties.IsMandatory = uploadColumn.IsMandatory;

            uploadProperties.IsUnique = uploadColumn.GetIsUnique();

            uploadProperties.IsSkipZero = uploadColumn.GetIsSkipZero();

            uploadProperties.IsDisable = uploadColumn.GetIsDisable();



            uploadProperties.XppMethodName = uploadColumn.MethodName;

            if (uploadColumn.MetaData == null)

            {

                uploadProperties.MetaData.Instructions = uploadColumn.GetInstruction();

            }

            else

            {

                uploadProperties.MetaData.Load(uploadColumn.MetaData);

            }



            // The properties are attached here, before any deferred action runs, so the action
            // closures and later lookups can reach them through the field.
            uploadField.UploadProperties = uploadProperties;

            uploadField.StyleProperties.IsVisible = uploadColumn.GetIsVisible();



            if (uploadColumn.HasParentFieldName)

            {



                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.ParentField);

                if (uploadColumn.IsNumberSequence)

                {

                    uploadProperties.IsNumberSequence = uploadColumn.IsNumberSequence;

                    uploadProperties.NumberSequenceCondition = uploadColumn.NumberSequenceCondition;

                }





                postBuildActions.Add(inTemplate =>

                {

                    NewField parentField = inTemplate.GetParentFields(CreateParentFieldsCallback, uploadField).FirstOrDefault(item => item.Name.Equals(uploadColumn.ParentFieldName)) ?? new NewField(uploadField.DataSource.ParentDataSource) { Name = uploadColumn.ParentFieldName, IsMissing = true };

                    uploadProperties.ParentField = parentField;

                });



            }

            else if (uploadColumn.HasChildFieldKey)

            {

                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.ChildField);

                if (uploadColumn.IsNumberSequence)

                {

                    uploadProperties.IsNumberSequence = uploadColumn.IsNumberSequence;

                    uploadProperties.NumberSequenceCondition = uploadColumn.NumberSequenceCondition;

                }



                // The child field is matched by key or by name, ignoring case. Unlike the parent
                // case, a missing child field makes the deferred action throw.
                postBuildActions.Add(inTemplate =>

                {

                    NewField childField = inTemplate.GetChildFields(uploadField).FirstOrDefault(item => item.Key.Equals(uploadColumn.ChildFieldKey, StringComparison.InvariantCultureIgnoreCase) || item.Name.Equals(uploadColumn.ChildFieldKey, StringComparison.InvariantCultureIgnoreCase));

                    if (childField == null)

                    {

                        throw new Exception(string.Format("Child field '{0}' was not found", uploadColumn.ChildFieldKey));

                    }

                    uploadProperties.ChildField = childField;

                });

            }

            else if (uploadColumn.Incremental == true)

            {

                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.Incremental);

                uploadProperties.Value.Value = uploadColumn.UploadValue;

            }

            else if (uploadColumn.IsNumColumnsSet)

            {

                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.MultiColumns);

                int numColumns = uploadColumn.NumColumns;



                uploadTemplate.SetNumColumns(numColumns);



                // Deferred because the start-date field may be a column added to UploadFields
                // later in this same template. First throws if no upload field has exactly that
                // key, compared case-sensitively.
                if (!string.IsNullOrEmpty(uploadColumn.StartDateFieldKey))

                {

                    postBuildActions.Add(inTemplate =>

                    {

                        NewField dateColumn = inTemplate.UploadFields.First(col => col.Key.Equals(uploadColumn.StartDateFieldKey));

                        dateColumn.UploadProperties.IsAutoIncrementDate = true;

                        dateColumn.UploadProperties.DatePeriod = uploadColumn.Period;

                        dateColumn.UploadProperties.DatePeriodCount = uploadColumn.PeriodCount;



                        inTemplate.SetAutoIncrementDateColumn(dateColumn);

                        

                    });

                }

                uploadProperties.SetMultiColumns(numColumns);



                // Values are filled only while both counts allow. For example, with numColumns 3
                // and two columns, Values[0] and Values[1] get the columns' values and Values[2]
                // is left as SetMultiColumns made it.
                for (int i = 0; i < numColumns; i++)

                {

                    if (i < uploadProperties.Values.Count && i < uploadColumns.Count)

                    {

                        uploadProperties.Values[i].Value = uploadColumns[i].UploadValue;

                    }

                }

            }

            else if (uploadColumn.GetCalculationQuery() != null)

            {

                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.ReferenceField);

                uploadProperties.CalculationQuerySnippet = uploadColumn.CalculationQuerySnippet;

            }

            else

            {

                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.Value);

                if (uploadColumn.IsNumberSequence)

                {

                    uploadProperties.IsNumberSequence = uploadColumn.IsNumberSequence;

                    uploadProperties.NumberSequenceCondition = uploadColumn.NumberSequenceCondition;

                }



                uploadProperties.Value.Value = uploadColumn.UploadValue;

            }



            // Runs for every branch, once the value type and values are set.
            uploadTemplate.ConfigureUploadField(uploadProperties);



        }





        /// <summary>
        /// Maps the stored query type to the view model's upload type. Both JournalUpload and
        /// Create map to Journal, and any other type throws.
        /// </summary>
        private UploadQueryType GetViewModelType(QueryType uploadType)

        {

            switch (uploadType)

            {

                case QueryType.Append:

                    return UploadQueryType.Append;

                case QueryType.FindReplace:

                    return UploadQueryType.FindReplace;

                case QueryType.Update:

                    return UploadQueryType.Update;

                case QueryType.JournalUpload:

                case QueryType.Create:

                    return UploadQueryType.Journal;

            }

            throw new ArgumentOutOfRangeException("Unknown upload type: " + uploadType);

        }



        /// <summary>
        /// The default implementation builds the data source from the model alone and does not use
        /// connectionName.
        /// </summary>
        protected virtual NewDataSource CreateDataSource(string connectionName, DataSource dsm)

        {

            return NewDataSource.BuildFromModel(dsm);

        }



    }

}
