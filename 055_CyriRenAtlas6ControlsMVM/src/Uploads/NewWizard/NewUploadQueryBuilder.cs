/*
 * Turns the upload wizard's view models into an UploadQuery that the server can run. BuildQuery
 * chooses one or two templates from the upload type, and each template comes from
 * BuildTemplateModel. BuildTemplateModel first builds the data source tree, filters and output
 * fields through BuildDataSources and BuildFilters. It then maps each upload field to one or more
 * UploadColumns, using a lookup from field view model to output field. After the templates exist,
 * ValidateInventDim marks any InventDim child join and points its key column at a generated
 * dimension id. CanBuildUploadQuery and CheckCanBuildUploadQuery report, without building
 * anything, whether the view model passes NewQueryValidation.
 */
namespace CyriRen.Atlas6.Controls.MVM.Uploads.NewWizard
{
    using CyriRen.Atlas6.Common.Metadata;
    using CyriRen.Atlas6.Common.PCL;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer;
    using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
    using CyriRen.Atlas6.Common.PCL.Query;
    using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Keeps no state between builds apart from the Atlas controller, which BuildDataSources uses
    /// to look up entities.
    /// </summary>
    public class NewUploadQueryBuilder
    {
        public NewUploadQueryBuilder(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        public IAtlasController Atlas { get; set; }

        /// <summary>
        /// Builds UploadQuery object from a NewUploadQuery object.
        /// </summary>
        /// <returns>The UploadQuery. Always returns PR queries.</returns>
        public UploadQuery BuildQuery(NewUploadQuery uploadQuery)
        {
            // Each call starts from a new UploadQuery, so a builder instance can be reused for
            // several builds.
            UploadQuery resultQuery = new UploadQuery();

            resultQuery.Title = uploadQuery.Title;
            resultQuery.MetaData = new MetaData();
            uploadQuery.MetaData.UpdateModel(resultQuery.MetaData);
            // GetModelType throws ArgumentOutOfRangeException for any type other than Append,
            // Update, FindReplace or Journal. A Batch or Unknown upload therefore fails here,
            // before the switch runs.
            resultQuery.QueryType = GetModelType(uploadQuery.UploadType);
            switch (uploadQuery.UploadType)
            {
                case UploadQueryType.Append:
                case UploadQueryType.Update:
                case UploadQueryType.FindReplace:
                    var templateVm = uploadQuery.Template1;
                    var template = BuildTemplateModel(templateVm);

                    // BuildTemplateModel takes the query type from the template's own UploadType,
                    // and this line overrides it with the parent's type so that both agree.
                    template.Query.QueryType = resultQuery.QueryType;
                    resultQuery.UploadTemplates.Add(template);
                    break;
                case UploadQueryType.Journal:
                    // Header, Line
                    var journalTemplate1 = BuildTemplateModel(uploadQuery.Template1);
                    // Journal uploads need both Template1 (header) and Template2 (lines). If
                    // either has no Query, BuildTemplateModel throws.
                    var journalTemplate2 = BuildTemplateModel(uploadQuery.Template2);

                    journalTemplate1.Query.QueryType = QueryType.PrJournalHeaderCreate;
                    journalTemplate2.Query.QueryType = QueryType.PrJournalLinesCreate;
                    resultQuery.UploadTemplates.Add(journalTemplate1);
                    resultQuery.UploadTemplates.Add(journalTemplate2);

                    // Set query return information
                    resultQuery.ReturnFieldKey = uploadQuery.ReturnFieldKey;
                    resultQuery.ReturnFieldInsertLocation = uploadQuery.ReturnFieldInsertLocation;
                    resultQuery.SuccessMethodName = uploadQuery.SuccessMethodName;
                    resultQuery.FailureMethodName = uploadQuery.FailureMethodName;

                    // Set query method name
                    IServerQuery header = resultQuery.UploadTemplates[0].Query;
                    IServerQuery line = resultQuery.UploadTemplates[1].Query;
                    header.QueryType = QueryType.PrJournalHeaderCreate;
                    line.QueryType = QueryType.PrJournalLinesCreate;
                    break;
                default:
                    // Batch, Unknown
                    throw new ArgumentOutOfRangeException("Builder does not support Batch.");
            }

            // The validation flag and the InventDim check run only after the switch, so they cover
            // every template, including both journal templates.
            foreach (UploadTemplate template in resultQuery.UploadTemplates)
            {
                template.IsDisableValidation = uploadQuery.IsDisableValidation;
                ValidateInventDim(template);
            }

            return resultQuery;
        }

        /// <summary>
        /// Checks and rectify up to 1-level expansion of InventDim.
        /// </summary>
        /// <param name="template">Upload query / template to check against</param>
        public void ValidateInventDim(UploadTemplate template)
        {
            IServerQuery query = template.Query;
            // The three flags are reset to "False" before the loop. A template checked more than
            // once then keeps no stale "True" once its InventDim join has gone.
            query.Attributes[AtlasQueryAttributeName.HasInventDim] = bool.FalseString;
            query.Attributes[AtlasQueryAttributeName.MakeNewInventDim] = bool.FalseString;
            query.Attributes[AtlasQueryAttributeName.LookupInventDim] = bool.FalseString;
            foreach (DataSource childDs in query.PrimaryDataSource.ChildDataSources.Values)
            {
                // Reset for each child, so a key from an earlier InventDim child is never reused
                // for another child.
                string inventDimFieldKey = string.Empty;
                if (childDs.Name.Equals("InventDim", StringComparison.OrdinalIgnoreCase))
                {
                    string relatedFieldKey = childDs.RelatedFieldName;
                    inventDimFieldKey = string.Format("{0}.{1}", childDs.Key, relatedFieldKey);
                    query.Attributes[AtlasQueryAttributeName.HasInventDim] = bool.TrueString;
                    query.Attributes[AtlasQueryAttributeName.MakeNewInventDim] = bool.TrueString;
                    query.Attributes[AtlasQueryAttributeName.LookupInventDim] = bool.TrueString;

                    UploadColumn field = null;
                    foreach (UploadColumn col in template.Columns)
                    {
                        // Only FieldOutputField columns can match, and the key comparison is
                        // ordinal and case-sensitive.
                        if (col.Field is FieldOutputField && col.Field.Key.Equals(inventDimFieldKey))
                        {
                            field = col;
                            break;
                        }
                    }
                    // If no column matches the key, the flags stay "True" but no column is
                    // rewritten.
                    if (field != null)
                    {
                        field.Field.Attributes["MethodCall"] = bool.TrueString;
                        field.UploadValue = "newDimId";
                    }
                }
            }
        }

        /// <summary>
        /// Gets model's query type.
        /// </summary>
        public static QueryType GetModelType(UploadQueryType uploadType)
        {
            switch (uploadType)
            {
                case UploadQueryType.Append:
                    return QueryType.PrUploadAppend;
                case UploadQueryType.Update:
                    return QueryType.PrUploadUpdate;
                case UploadQueryType.FindReplace:
                    return QueryType.PrUploadFindReplace;
                case UploadQueryType.Journal:
                    return QueryType.PrJournalHeaderCreate;
                default:
                    throw new ArgumentOutOfRangeException("Unknown upload type: " + uploadType);
            }
        }

        /// <summary>
        /// Fills serverQuery with one DataSource for each data source view model, along with its
        /// filters and output fields. Both lookup dictionaries are filled for the caller. A parent
        /// must come before its children in queryViewModel.DataSources, or the parent lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private void BuildDataSources(ServerQuery serverQuery,
                                      NewQuery queryViewModel,
                                      Dictionary<NewField, FieldOutputField> outputFieldLookupByViewModel,
                                      Dictionary<FieldOutputField, ServerQuery> serverQueryLookupByOutputField)
        {
            // Maps each view model to the DataSource built from it, so that later children can
            // find their parent DataSource.
            var dsViewModelLookup = new Dictionary<NewDataSource, DataSource>();
            foreach (NewDataSource dsViewModel in queryViewModel.DataSources)
            {
                Entity entity = Atlas.EntityByName(serverQuery.DataConnection.Name, dsViewModel.Name);
                DataSource ds;
                if (dsViewModel.ParentDataSource == null)
                {
                    // A data source with no parent becomes a root and is not attached to any
                    // ChildDataSources.
                    ds = DataSource.Create(dsViewModel.DsType, dsViewModel.Name, dsViewModel.Label, -1);
                }
                else
                {
                    DataSource parentDs = dsViewModelLookup[dsViewModel.ParentDataSource];
                    // A RelatedFieldName selects a join on named fields. Without it, the join
                    // follows a relation from the parent field.
                    if (!string.IsNullOrEmpty(dsViewModel.RelatedFieldName))
                    {
                        ds = DataSource.CreateByFieldJoin(dsViewModel.DsType, dsViewModel.Name, dsViewModel.ParentFieldName,
                                                          parentDs, dsViewModel.RelatedFieldName);
                    }
                    else
                    {
                        ds = DataSource.CreateByRelationJoin(dsViewModel.DsType, dsViewModel.Name, dsViewModel.ParentFieldName,
                                                             parentDs);
                    }
                    // Attaching the child to its parent gives ValidateInventDim its tree.
                    // Dictionary.Add throws if the parent already has a child with the same key.
                    parentDs.ChildDataSources.Add(ds.Key, ds);
                }

                ds.Label = dsViewModel.Label;

                dsViewModelLookup.Add(dsViewModel, ds);
                serverQuery.AddDataSource(ds);

                BuildFilters(entity, serverQuery, dsViewModel, ds);

                // Every field of the data source becomes an output field, whether or not it is an
                // upload field. This lets upload fields and the auto-increment date column be
                // found later by their view model.
                foreach (NewField fieldVm in dsViewModel.Fields)
                {
                    string fieldName = fieldVm.Name;
                    string fieldDisplayLabel = fieldVm.DisplayLabel;
                    string fieldType = fieldVm.Type;

                    FieldOutputField outputField = FieldOutputField.Create(ds, fieldName, fieldDisplayLabel, fieldType);
                    outputField.SortOrder = fieldVm.DataProperties.SortOrder;
                    outputField.Aggregation = fieldVm.DataProperties.Aggregation;
                    outputField.Invert = fieldVm.DataProperties.IsInvert;
                    ds.OutputFields.Add(outputField.Key, outputField);

                    // save for UploadField retrieval by field viewmodels
                    outputFieldLookupByViewModel.Add(fieldVm, outputField);

                    // save the query for the output field
                    serverQueryLookupByOutputField.Add(outputField, serverQuery);
                }
            }
        }

        /// <summary>
        /// Turns each filter view model into a range field on ds. A criteria that starts with "="
        /// is also stored as a refers-to value.
        /// </summary>
        private void BuildFilters(Entity entity, ServerQuery serverQuery, NewDataSource dsViewModel, DataSource ds)
        {
            foreach (NewFilter filterVm in dsViewModel.Filters)
            {
                var filter = new FieldString(filterVm.Criteria, ds, filterVm.Name);
                filter.IsPassThroughFilter = filterVm.IsPassThrough;
                filter.SetLabel(filterVm.Label);
                if (filterVm.Criteria.StartsWith("="))
                {
                    filter.SetRefersTo(filterVm.Criteria);
                }
                // Add throws if two filters on the data source produce the same key.
                ds.RangeFields.Add(filter.Key, filter);
            }
        }

        /// <summary>
        /// Builds one UploadTemplate from a template view model. The query and its connection must
        /// be non-null. Every upload field must have a name and must also appear among the data
        /// source fields, or the lookup throws KeyNotFoundException. Columns are added in
        /// upload-field order, and a multi-column field expands into several adjacent columns.
        /// </summary>
        private UploadTemplate BuildTemplateModel(UploadQueryTemplate uploadTemplateVm)
        {
            UploadQueryTemplate uploadVm = uploadTemplateVm;
            NewQuery queryVm = uploadVm.Query;

            if (queryVm == null)
                throw new NullReferenceException("Template is null");
            if (queryVm.Connection == null)
                throw new NullReferenceException("Template's connection is null");

            DataConnection dc = queryVm.Connection.BuildModel();
            // The query type comes from the template's own UploadType. BuildQuery may replace it
            // later.
            QueryType qt = GetModelType(uploadVm.UploadType);
            var query = new ServerQuery()
                            {
                                DataConnection = dc,
                                QueryType = qt
                            };

            Dictionary<NewField, FieldOutputField> outputFieldLookupByViewModel = new Dictionary<NewField, FieldOutputField>();
            Dictionary<FieldOutputField, ServerQuery> serverQueryLookupByOutputField = new Dictionary<FieldOutputField, ServerQuery>();
            BuildDataSources(query, queryVm, outputFieldLookupByViewModel, serverQueryLookupByOutputField);

            var uploadColumns = new List<UploadColumn>();
            var axDataPlatform = queryVm.Connection.DataPlatform;
            foreach (NewField fieldVm in uploadVm.UploadFields)
            {

                // Check for the validity of the fields
                if (string.IsNullOrEmpty(fieldVm.Name))
                {
                    throw new Exception("Field name cannot be null");
                }

                FieldOutputField outputField = outputFieldLookupByViewModel[fieldVm];
                UploadFieldProperties props = fieldVm.UploadProperties;

                bool isMandatory = props.IsMandatory;
                int numColumnsInMultiColumn = uploadVm.NumColumns;
                bool isNumberSequence = props.IsNumberSequence;
                NumberSequenceCondition numberSequenceCondition = props.NumberSequenceCondition;
                // props.Value.Value supplies the value for the Value and Incremental cases and for
                // the first column of a multi-column field.
                string numberSequenceValue = props.Value.Value;
                bool isVisible = fieldVm.StyleProperties.IsVisible;
                bool isUnique = props.IsUnique;
                bool isSkipZero = props.IsSkipZero;
                bool isDisable = props.IsDisable;
                // Each UploadColumn gets its own MetaData instance, and the field's metadata view
                // model is applied to it.
                UploadColumn uploadColumn = new UploadColumn(outputField, 0)
                {
                    IsMandatory = isMandatory,
                    MetaData = new MetaData()
                };
                props.MetaData.UpdateModel(uploadColumn.MetaData);
                uploadColumn.SetIsVisible(isVisible);
                uploadColumn.SetIsUnique(isUnique);
                uploadColumn.SetIsSkipZero(isSkipZero);
                uploadColumn.SetIsDisable(isDisable);
                uploadColumn.MethodName = props.XppMethodName;

                switch (props.ValueType)
                {
                    case UploadValueType.Value:
                        if (isNumberSequence)
                        {
                            uploadColumn.SetNumberSequence(numberSequenceCondition, numberSequenceValue, axDataPlatform);
                        }
                        uploadColumn.UploadValue = numberSequenceValue;
                        uploadColumns.Add(uploadColumn);
                        // For an update upload, a unique column also becomes a filter on its
                        // table, so the selection query can find the record that already has this
                        // identifier.
                        if (uploadColumn.IsUnique && qt == QueryType.PrUploadUpdate)
                        {
                            // add to selection query so that we can find the identifier if it exists
                            DataSource ds = query.GetDataSource(uploadColumn.Field.DataSourceKey);
                            if (ds == null)
                            {
                                throw new Exception(string.Format("Upload identifier field's table '{0}' not found",
                                    uploadColumn.Field.DataSource.Name));
                            }

                            var temp = new FieldString(numberSequenceValue, ds, uploadColumn.Field.Name);
                            if (numberSequenceValue.StartsWith("="))
                            {
                                temp.SetRefersTo(numberSequenceValue);
                            }
                            // If there is a filter (on a field) already on the main selection query, ignore the above temp
                            if (ds.RangeFields.ContainsKey(uploadColumn.Field.Key))
                            {
                                var filterOnFieldAlready = (FieldString)ds.RangeFields[uploadColumn.Field.Key];
                                string filterOnFieldAlreadyCriteria = filterOnFieldAlready.HasRefersTo()
                                    ? filterOnFieldAlready.GetRefersTo()
                                    : filterOnFieldAlready.GetCriteria();
                                string currentFilterCriteria = temp.HasRefersTo() ? temp.GetRefersTo() : temp.GetCriteria();
                                if (filterOnFieldAlreadyCriteria != currentFilterCriteria)
                                {
                                    temp = filterOnFieldAlready;
                                }
                            }
                            // The indexer overwrites instead of adding, so an existing key does
                            // not throw here, unlike Add in BuildFilters.
                            ds.RangeFields[temp.Key] = temp;
                        }
                        break;
                    case UploadValueType.Incremental:
                        uploadColumn.Incremental = true;
                        uploadColumn.UploadValue = numberSequenceValue;
                        uploadColumns.Add(uploadColumn);
                        break;
                    // With NumColumns = 3 and two entries in props.Values, this produces three
                    // columns. The first takes props.Value.Value, the second takes Values[1], and
                    // the third gets no UploadValue. With NumColumns of 1 or less, only the first
                    // column is produced.
                    case UploadValueType.MultiColumns:
                        uploadColumn.MultiColumn = true;
                        uploadColumn.NumColumns = numColumnsInMultiColumn;

                        NewField autoIncrementDateColumn = uploadVm.AutoIncrementDateColumn;
                        if (autoIncrementDateColumn != null)
                        {
                            // The auto-increment date column must be one of the data source
                            // fields, or this lookup throws.
                            FieldOutputField outputField2 = outputFieldLookupByViewModel[autoIncrementDateColumn];
                            uploadColumn.StartDateFieldKey = outputField2.Key;
                            uploadColumn.Period = autoIncrementDateColumn.UploadProperties.DatePeriod;
                            uploadColumn.PeriodCount = autoIncrementDateColumn.UploadProperties.DatePeriodCount;
                        }

                        uploadColumn.UploadValue = numberSequenceValue;
                        uploadColumns.Add(uploadColumn);
                        // The extra columns copy the flags, metadata and method name of the first
                        // column. They do not get NumColumns, the start date key or the period
                        // settings.
                        for (int i = 1; i < numColumnsInMultiColumn; i++)
                        {
                            UploadColumn multiColumn = new UploadColumn(outputField, 0)
                            {
                                IsMandatory = isMandatory,
                                MetaData = new MetaData()
                            };
                            props.MetaData.UpdateModel(multiColumn.MetaData);
                            multiColumn.MultiColumn = true;
                            multiColumn.SetIsVisible(isVisible);
                            multiColumn.SetIsUnique(isUnique);
                            multiColumn.SetIsSkipZero(isSkipZero);
                            multiColumn.SetIsDisable(isDisable);
                            multiColumn.MethodName = props.XppMethodName;

                            if (i < props.Values.Count)
                            {
                                multiColumn.UploadValue = props.Values[i].Value;
                            }

                            uploadColumns.Add(multiColumn);

                        }
                        break;
                    case UploadValueType.ParentField:
                        if (props.ParentField == null)
                        {
                            throw new Exception("Parent field not selected");
                        }
                        if (isNumberSequence)
                        {
                            // A parent-field number sequence is keyed by the parent field's Name.
                            // The child-field case below uses the field's Key instead.
                            uploadColumn.SetNumberSequence(numberSequenceCondition, props.ParentField.Name, axDataPlatform);
                        }

                        uploadColumn.ParentFieldName = props.ParentField.Name;
                        uploadColumns.Add(uploadColumn);
                        break;
                    case UploadValueType.ChildField:
                        if (props.ChildField == null)
                        {
                            throw new Exception("Child field not selected");
                        }
                        if (isNumberSequence)
                        {
                            uploadColumn.SetNumberSequence(numberSequenceCondition, props.ChildField.Key, axDataPlatform);
                        }

                        uploadColumn.ChildFieldKey = props.ChildField.Key;
                        uploadColumns.Add(uploadColumn);
                        break;
                    case UploadValueType.ReferenceField:
                        // A reference field becomes a custom-row column whose value comes from the
                        // calculation snippet, not from a table value.
                        uploadColumn.ColumnType = ColumnType.CustomRow;
                        uploadColumn.CalculationQuerySnippet = props.CalculationQuerySnippet;
                        uploadColumns.Add(uploadColumn);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            var template = new UploadTemplate(query);
            template.Columns.AddRange(uploadColumns);

            return template;
        }

        /// <summary>
        /// Returns true when validation reports no messages.
        /// </summary>
        public static bool CanBuildUploadQuery(IAtlasController atlas, NewUploadQuery query)
        {
            return !CheckCanBuildUploadQuery(atlas, query).Any();
        }

        /// <summary>
        /// Each string in the list describes one reason the view model cannot be built.
        /// </summary>
        public static List<string> CheckCanBuildUploadQuery(IAtlasController atlas, NewUploadQuery query)
        {
            return NewQueryValidation.CheckUploadQuery(query, atlas);
        }
    }
}
