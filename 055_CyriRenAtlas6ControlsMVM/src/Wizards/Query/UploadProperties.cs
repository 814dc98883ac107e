/*
 * Holds the view-model state for configuring an upload query: per-field upload options and values,
 * the template that lays out the query's upload fields, and helpers that work out which entity
 * fields count as unique and which company value filters an upload. A field's properties get
 * defaults from the entity metadata first, and the template then restricts them depending on
 * whether the field is the company field, a unique field of an Update upload, or neither. The
 * template holds the column count and moves fields within the query's selected fields. Changing a
 * field's value type or the column count resizes that field's list of values, and reordering
 * fields rewrites each data source's field list to match. Each value view model reports its
 * position through a callback to its owning field properties, which re-raise their value, summary
 * and error state whenever a value or the value list changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.Controls.MVM.Uploads;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Static helpers that read entity metadata and upload queries without keeping any state of
    /// their own.
    /// </summary>
    public static class UploadEntity
    {
        /// <summary>
        /// Matches by the name from GetName rather than by reference, so a field instance taken
        /// from elsewhere still matches a unique field with the same name.
        /// </summary>
        public static bool IsUniqueField(Entity entity,
            EntityField field)
        {
            return GetUniqueFields(entity).Any(e => e.GetName().Equals(field.GetName()));
        }

        /// <summary>
        /// Prefers the entity's declared unique fields. Only when there are none does it treat
        /// every field named in any index as unique.
        /// </summary>
        public static IList<EntityField> GetUniqueFields(Entity entity)
        {
            var uniqueFields = entity.GetUniqueFields();
            if (!uniqueFields.Any())
            {
                // Flattens the field names of all indexes and removes duplicates, so a name used
                // by two indexes yields one field. Names with no entry in entity.Fields are
                // dropped by the null filter below.
                uniqueFields = entity.Indexes.SelectMany(index => index.Value)
                    .Distinct()
                    .Select(name =>
                    {
                        EntityField field;
                        entity.Fields.TryGetValue(name, out field);
                        return field;
                    })
                    .Where(field => field != null)
                    .ToList();
            }
            return uniqueFields;
        }

        /// <summary>
        /// Returns the value of the company field for the listed NAV platforms. Every other
        /// platform, and a listed platform with no such field, gets an empty string.
        /// </summary>
        public static string GetUploadCompanyFilter(NewUploadQuery uploadQuery)
        {
            switch (uploadQuery.Connection.DataPlatform)
            {
                case DataPlatform.NAV2009:
                case DataPlatform.NAV2013:
                case DataPlatform.NAV2013_SQL:
                case DataPlatform.NAV4_SQL:
                case DataPlatform.NAV2016CSIDE_SQL:
                    {
                        // Only the first upload field that CompanyOperations recognises is used.
                        // Its single Value entry is returned, not a multi-column list.
                        var companyField = uploadQuery.Template1.UploadFields.FirstOrDefault(f => CompanyOperations.IsDataAreaId(f.Name));
                        if (companyField != null)
                        {
                            return companyField.UploadProperties.Value.Value;
                        }
                        break;
                    }
            }
            return string.Empty;
        }
    }
    /// <summary>
    /// Upload settings for one field: how its value is supplied (ValueType), the values themselves,
    /// flags that the template locks or unlocks, and derived summary and error properties for
    /// binding.
    /// </summary>
    [DataContract]
    public class UploadFieldProperties : ViewModelBase,
        IUploadValueViewModelCallback
    {
        /// <summary>
        /// Subscribes through the weak-event manager so the collection does not keep a strong
        /// reference to this object. Cleanup undoes the subscription.
        /// </summary>
        public UploadFieldProperties()
        {
            CollectionChangedEventManager.AddHandler(Values, OnValuesCollectionChanged);                                                            
        }

        public override void Cleanup()
        {
            CollectionChangedEventManager.RemoveHandler(Values, OnValuesCollectionChanged);
        }


        private readonly ObservableCollection2<UploadValueViewModel> _values = new ObservableCollection2<UploadValueViewModel>();
        private MetaDataViewModel _metaData = new MetaDataViewModel();
        private bool _isUnique;
        private bool _isMandatory;
        private bool _isSkipZero;
        private string _xppMethodName;
        private bool _isNumberSequence;
        private NumberSequenceCondition _numberSequenceCondition = NumberSequenceCondition.AlwaysUse;
        private NewField _parentField;
        private NewField _childField;
        private bool _isDisable;
        private UploadValueType _valueType;
        private bool _isAutoIncrementDate;
        private int _datePeriodCount;
        private MultiColumnPeriod _datePeriod;
        private AtlasSnippet _calculationQuerySnippet;

        /// <summary>
        /// Read by ConfigureUploadField, where it takes precedence over the unique and normal
        /// configurations.
        /// </summary>
        public bool IsCompany { get; set; }

        /// <summary>
        /// Items that left the collection are unsubscribed. Every current item is then unsubscribed
        /// and subscribed again, so each item ends up with exactly one Value handler, whether it
        /// was just added or already present.
        /// </summary>
        private void OnValuesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var valueItem in e.OldItems.OfType<UploadValueViewModel>())
                {
                    PropertyChangedEventManager.RemoveHandler(valueItem, OnValueChanged, GetPropertyName(() => valueItem.Value));
                }
            }

            foreach (var valueItem in Values)
            {
                PropertyChangedEventManager.RemoveHandler(valueItem, OnValueChanged, GetPropertyName(() => valueItem.Value));
                PropertyChangedEventManager.AddHandler(valueItem, OnValueChanged, GetPropertyName(() => valueItem.Value));
            }
            RaiseValuePropertyEvents();
        }

        private void OnValueChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseValuePropertyEvents();
        }

        /// <summary>
        /// Value, ValueSummary and IsValueError all derive from the value list, so they are always
        /// raised together.
        /// </summary>
        private void RaiseValuePropertyEvents()
        {
            RaisePropertyChanged(() => Value);
            RaisePropertyChanged(() => ValueSummary);
            RaisePropertyChanged(() => IsValueError);
        }

        public bool IsUnique
        {
            get { return _isUnique; }
            set { Set(() => IsUnique, ref _isUnique, value); }
        }

        /// <summary>
        /// IsValueError only reports errors for mandatory fields, so changing this flag also
        /// refreshes the value-derived properties.
        /// </summary>
        public bool IsMandatory
        {
            get { return _isMandatory; }
            set
            {
                Set(() => IsMandatory, ref _isMandatory, value);
                RaiseValuePropertyEvents();
            }
        }

        public bool IsSkipZero
        {
            get { return _isSkipZero; }
            set { Set(() => IsSkipZero, ref _isSkipZero, value); }
        }

        public string XppMethodName
        {
            get { return _xppMethodName; }
            set { Set(() => XppMethodName, ref _xppMethodName, value); }
        }

        public bool IsNumberSequence
        {
            get { return _isNumberSequence; }
            set { Set(() => IsNumberSequence, ref _isNumberSequence, value); }
        }

        public NumberSequenceCondition NumberSequenceCondition
        {
            get { return _numberSequenceCondition; }
            set { Set(() => NumberSequenceCondition, ref _numberSequenceCondition, value); }
        }


        /// <summary>
        /// Both the summary and the error state of a ParentField-type value depend on this, so they
        /// are refreshed as well.
        /// </summary>
        public NewField ParentField
        {
            get { return _parentField; }
            set
            {
                Set(() => ParentField, ref _parentField, value);
                RaiseValuePropertyEvents();
            }
        }

        public NewField ChildField
        {
            get { return _childField; }
            set
            {
                Set(() => ChildField, ref _childField, value);
                RaiseValuePropertyEvents();
            }
        }

        public bool IsDisable
        {
            get { return _isDisable; }
            set { Set(() => IsDisable, ref _isDisable, value); }
        }

        /// <summary>
        /// Changing the type changes which branch ValueSummary takes. Callers use SetFieldValueType
        /// so the value list is resized to match the new type.
        /// </summary>
        public UploadValueType ValueType
        {
            get { return _valueType; }
            set
            {
                Set(() => ValueType, ref _valueType, value);
                RaisePropertyChanged(() => ValueSummary);
            }
        }

        public bool IsAutoIncrementDate
        {
            get { return _isAutoIncrementDate; }
            set { Set(() => IsAutoIncrementDate, ref _isAutoIncrementDate, value); }
        }

        public int DatePeriodCount
        {
            get { return _datePeriodCount; }
            set { Set(() => DatePeriodCount, ref _datePeriodCount, value); }
        }

        public MultiColumnPeriod DatePeriod
        {
            get { return _datePeriod; }
            set { Set(() => DatePeriod, ref _datePeriod, value); }
        }


        public ObservableCollection2<UploadValueViewModel> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// Never returns null. If the list is empty, a new value is created and added, and that
        /// addition raises the collection handler and the value events.
        /// </summary>
        public UploadValueViewModel Value
        {
            get
            {
                var value = Values.FirstOrDefault();
                if (value == null)
                {
                    value = new UploadValueViewModel(this);
                    Values.Add(value);                    
                }
                return value;
            }          
        }

        /// <summary>
        /// Takes the first ClientQuery in the snippet. Returns null when there is no snippet or
        /// when none of its queries is a ClientQuery.
        /// </summary>
        public ClientQuery GetCalculationQuery()
        {
            if (CalculationQuerySnippet == null)
                return null;

            return CalculationQuerySnippet.Queries.OfType<ClientQuery>().FirstOrDefault();
        }

        /// <summary>
        /// Raising PropertyChanged with an empty name tells bindings that every property may have
        /// changed, because the calculation feeds both ValueSummary and IsValueError.
        /// </summary>
        public AtlasSnippet CalculationQuerySnippet
        {
            get { return _calculationQuerySnippet; }
            set
            {
                Set(() => CalculationQuerySnippet, ref _calculationQuerySnippet, value);
                RaisePropertyChanged(String.Empty);
            }
        }

        /// <summary>
        /// Display text for the configured value. Placeholder texts are returned when the needed
        /// parent field, child field or calculation is missing.
        /// </summary>
        public string ValueSummary
        {
            get
            {
                switch (ValueType)
                {
                    case UploadValueType.Value:
                    case UploadValueType.Incremental:
                        {
                            return Value.Value;
                        }
                    case UploadValueType.MultiColumns:
                        {
                            // Blank entries are skipped, so the values "A", "" and "C" give "A,C".
                            return String.Join(",", Values
                                .Select(v => v.Value)
                                .Where(value => !String.IsNullOrWhiteSpace(value)));
                        }
                    case UploadValueType.ParentField:
                        {
                            if (ParentField == null)
                                return "(Parent Field not set)";

                            return ParentField.Name;
                        }
                    case UploadValueType.ChildField:
                        {
                            if (ChildField == null)
                                return "(Child Field not set)";

                            return ChildField.Name;
                        }
                    case UploadValueType.ReferenceField:
                        {
                            // if calculation then parse the formula
                            var clientQuery = GetCalculationQuery();
                            if (clientQuery != null && (clientQuery.Presentation is FormulaPresentation))
                            {
                                var formula = clientQuery.Formula.Formula ?? String.Empty;
                                // Each pattern match whose captured group parses as an index below
                                // the union query's column count is replaced by that column's
                                // name. For example, with three columns, index 2 becomes
                                // Columns[2].Name, while index 5 or a non-numeric capture leaves
                                // the matched text as it is.
                                formula = Regex.Replace(formula, FormulaConstants.COLUMN_REGEX_PATTERN,
                                    m =>
                                    {
                                        int columnIndex;
                                        if (!Int32.TryParse(m.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value, out columnIndex)
                                            || columnIndex >= clientQuery.UnionQuery.Columns.Count)
                                            return m.Value;

                                        return clientQuery.UnionQuery.Columns[columnIndex].Name;
                                    });
                                if (!String.IsNullOrEmpty(formula))
                                    return formula;

                                return "(No return field)";
                            }
                            return "(Not set)";
                        }
                    default:
                        // Reached only for a ValueType outside the cases handled above.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        #region IUploadValueViewModelCallback Members

        /// <summary>
        /// Lets each value compute its own DisplayIndex. It returns -1 when the value is not in
        /// this list.
        /// </summary>
        int IUploadValueViewModelCallback.GetIndex(UploadValueViewModel value)
        {
            return Values.IndexOf(value);
        }

        #endregion

        /// <summary>
        /// Resizes the list to exactly numColumns entries while keeping existing entries in order.
        /// With 3 values, numColumns 2 keeps the first two and numColumns 4 keeps all three and
        /// adds one new value. Zero or a negative count empties the list.
        /// </summary>
        public void SetMultiColumns(int numColumns)
        {
            var list = Values.Take(numColumns).ToList();
            var numToAdd = numColumns - list.Count;
            for (var i = 0; i < numToAdd; i++)
            {
                list.Add(new UploadValueViewModel(this));
            }
            Values.SuspendEvents();
            Values.Clear();
            Values.AddRange(list);
            Values.ResumeEvents();
        }

        #region Errors

        /// <summary>
        /// True only for mandatory fields whose configured source is missing. A field that is not
        /// mandatory never reports an error.
        /// </summary>
        public bool IsValueError
        {
            get
            {
                if (IsMandatory)
                {
                    switch (ValueType)
                    {
                        case UploadValueType.Value:
                        case UploadValueType.Incremental:
                        case UploadValueType.MultiColumns:
                            {
                                // Counts as an error only when every value is null or empty. An
                                // empty list also counts as an error, because All returns true on
                                // an empty sequence.
                                return Values.All(v => String.IsNullOrEmpty(v.Value));
                            }
                        case UploadValueType.ParentField:
                            {
                                return ParentField == null;
                            }
                        case UploadValueType.ChildField:
                            {
                                return ChildField == null;
                            }
                        case UploadValueType.ReferenceField:
                            {
                                // Checks only that a snippet is set. It does not check that the
                                // snippet contains a formula.
                                return CalculationQuerySnippet == null;
                            }
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// If the property is set to null, the next read creates a fresh instance, so readers never
        /// get null.
        /// </summary>
        public MetaDataViewModel MetaData
        {
            get { return _metaData ?? (_metaData = new MetaDataViewModel()); }
            set { _metaData = value; }
        }
        public bool CanChangeValueType { get; set; }
        public bool CanUseNumberSequence { get; set; }
        public bool CanSetCommonOptions { get; set; }
        public bool CanSetMetaData { get; set; }

        /// <summary>
        /// Defaults must be applied before the template configures the field, because
        /// ConfigureUploadField reads IsUnique to choose the configuration.
        /// </summary>
        public static UploadFieldProperties Create(UploadQueryTemplate template, Entity entity, EntityField entityField)
        {
            var uploadProperties = new UploadFieldProperties();
            InitializeDefaultProperties(entity, entityField, uploadProperties);
            template.ConfigureUploadField(uploadProperties);
            return uploadProperties;
        }

        /// <summary>
        /// If either argument is null, IsMandatory and IsUnique keep their false defaults.
        /// </summary>
        private static void InitializeDefaultProperties(Entity entity, EntityField entityField, UploadFieldProperties uploadProperties)
        {
            if (entity != null && entityField != null)
            {
                uploadProperties.IsMandatory = entityField.GetIsMandatory();
                uploadProperties.IsUnique = UploadEntity.IsUniqueField(entity, entityField);
            }
        }
    }

    /// <summary>
    /// Upload layout for one query: upload type, column count, field order, the optional parent
    /// template and the auto-increment date column.
    /// </summary>
    [DataContract]
    public class UploadQueryTemplate : ViewModelBase
    {
        /// <summary>
        /// Caches parent field lists by data-source key. Nothing in this class removes entries, so
        /// each key's list is built once by the callback and then reused.
        /// </summary>
        private readonly Dictionary<String, List<NewField>> ParentFieldsByDataSourceKey = new Dictionary<String, List<NewField>>();

        public UploadQueryTemplate(NewQuery query)
        {
            Query = query;
        }

        public UploadQueryType UploadType { get; set; }

        private int _numColumns = 1;
        /// <summary>
        /// Values of zero or less are ignored. A positive value is stored and resizes every
        /// MultiColumns field of the query to that count, so setting 3 gives each of those fields
        /// exactly three values.
        /// </summary>
        [IgnoreDataMember]
        public int NumColumns
        {
            get { return _numColumns; }
            set
            {
                if (value > 0)
                {
                    SetNumColumns(value);

                    foreach (var field in Query.SelectedFields)
                    {
                        // If the field is a multi column... automatically set the number of columns
                        if (field.UploadProperties.ValueType == UploadValueType.MultiColumns)
                        {
                            field.UploadProperties.SetMultiColumns(value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the count and raises the change, without resizing any field's values.
        /// </summary>
        public void SetNumColumns(int value)
        {
            Set(() => NumColumns, ref _numColumns, value);
        }

        private NewQuery _query;

        [IgnoreDataMember]
        public NewQuery Query
        {
            get { return _query; }
            set { Set(() => Query, ref _query, value); }
        }

        private UploadQueryTemplate _parentTemplate;
        public UploadQueryTemplate ParentTemplate
        {
            get { return _parentTemplate; }
            set { Set(() => ParentTemplate, ref _parentTemplate, value); }
        }

        /// <summary>
        /// The parent is the field's own parent data source, or else the parent template's primary
        /// data source. The result lists cached fields that match the parent's current fields, in
        /// the parent's field order, followed by cached fields the parent does not currently have.
        /// With no parent, the result is empty.
        /// </summary>
        public IEnumerable<NewField> GetParentFields(Func<NewDataSource, List<NewField>> createFieldsCallback, NewField uploadField)
        {
            NewDataSource parentDataSource = uploadField.DataSource.ParentDataSource;
            if (parentDataSource == null && ParentTemplate != null)
            {
                parentDataSource = ParentTemplate.Query.PrimaryDataSource;
            }
            if (parentDataSource != null)
            {
                List<NewField> fields;
                ParentFieldsByDataSourceKey.TryGetValue(parentDataSource.Key, out fields);
                if (fields == null)
                {
                    fields = createFieldsCallback(parentDataSource);
                    ParentFieldsByDataSourceKey[parentDataSource.Key] = fields;
                }
                var existingFields = from f in parentDataSource.Fields
                                     select fields.FirstOrDefault(item => item.Name.Equals(f.Name))
                                         into p
                                         where p != null
                                         select p;
                var missingFields = from f in fields
                                    where parentDataSource.Fields.All(item => !item.Name.Equals(f.Name))
                                    select f;


                return existingFields.Concat(missingFields).ToList();
            }
            return new List<NewField>();
        }

        /// <summary>
        /// Builds one new field for each field of the entity found by connection and data-source
        /// name. Returns an empty list when no entity is found.
        /// </summary>
        public static List<NewField> CreateParentFields(IAtlasController atlas, NewDataSource dataSource)
        {
            List<NewField> result = new List<NewField>();
            var entity = atlas.EntityByName(dataSource.Query.ConnectionName, dataSource.Name);
            if (entity != null)
            {
                foreach (var entityField in entity.Fields.Values.Select(entityField => new NewField(dataSource, entityField)))
                {
                    result.Add(entityField);
                }
            }
            return result;
        }


        /// <summary>
        /// Lazily yields the fields of the direct child data sources only. Grandchildren are not
        /// included.
        /// </summary>
        public IEnumerable<NewField> GetChildFields(NewField uploadField)
        {
            var childDataSource = uploadField.DataSource;
            foreach (var ds in childDataSource.ChildDataSources)
            {
                foreach (var field in ds.Fields)
                {
                    yield return field;
                }
            }
        }

        private NewField _autoIncrementDateColumn;
        [IgnoreDataMember]
        public NewField AutoIncrementDateColumn
        {
            get { return _autoIncrementDateColumn; }
            // A previously chosen column loses its IsAutoIncrementDate flag only when a different
            // non-null column replaces it. Setting null, or setting the same column again, leaves
            // the flags as they are. The new column's flag is not set here.
            set
            {
                var currentValue = _autoIncrementDateColumn;
                if (SetAutoIncrementDateColumn(value))
                {
                    if (value != null && currentValue != null && currentValue != value)
                    {
                        currentValue.UploadProperties.IsAutoIncrementDate = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the stored value changed, which the property setter uses to decide
        /// whether to clear the old column.
        /// </summary>
        public bool SetAutoIncrementDateColumn(NewField value)
        {
            return Set(() => AutoIncrementDateColumn, ref _autoIncrementDateColumn, value);
        }
        [IgnoreDataMember]
        public bool HasMultiColumns
        {
            get { return UploadFields.Any(col => col.UploadProperties.ValueType == UploadValueType.MultiColumns); }
        }

        [IgnoreDataMember]
        public ObservableCollection2<NewField> UploadFields
        {
            get { return Query.SelectedFields; }
        }

        public void OnValueTypeChanged()
        {
            RaisePropertyChanged(() => HasMultiColumns);
        }

        /// <summary>
        /// Resizes the values before changing the type: every single-value type keeps only the
        /// first value, and MultiColumns takes the template's NumColumns. HasMultiColumns is then
        /// re-raised, because it depends on the field types.
        /// </summary>
        public void SetFieldValueType(UploadFieldProperties field, UploadValueType valueType)
        {
            switch (valueType)
            {
                case UploadValueType.Value:
                case UploadValueType.Incremental:
                case UploadValueType.ParentField:
                case UploadValueType.ChildField:
                case UploadValueType.ReferenceField:
                    {
                        field.SetMultiColumns(1);
                        break;
                    }
                case UploadValueType.MultiColumns:
                    {
                        field.SetMultiColumns(NumColumns);
                        break;
                    }
            }
            field.ValueType = valueType;
            OnValueTypeChanged();
        }

        /// <summary>
        /// With a null target, the field moves to the last position. Move removes the source and
        /// inserts it at the target's index, so in [A, B, C] moving C onto A gives [C, A, B]. If
        /// either field is not found, nothing changes.
        /// </summary>
        public void MoveField(NewField sourceField, NewField targetField)
        {
            var fields = UploadFields;
            var sourceIndex = fields.IndexOf(sourceField);
            int targetIndex;
            if (targetField == null)
            {
                targetIndex = fields.Count - 1;
            }
            else
            {
                targetIndex = fields.IndexOf(targetField);
            }

            if (sourceIndex >= 0 && targetIndex >= 0)
            {
                fields.Move(sourceIndex, targetIndex);
                RebuildDataSourceFields();
            }
        }

        /// <summary>
        /// Refills each data source's Fields with its upload fields in the current upload order.
        /// Fields of a data source that are not among the upload fields are dropped from it.
        /// </summary>
        private void RebuildDataSourceFields()
        {
            var query = Query;

            var uploadFields = UploadFields.ToArray();
            foreach (var ds in query.DataSources)
            {
                var fields = uploadFields.Where(f => f.DataSource == ds).ToArray();
                ds.Fields.Clear();
                ds.Fields.AddRange(fields);
            }
        }

        private void ConfigureAsNormalField(UploadFieldProperties field)
        {
            field.CanChangeValueType = true;
            field.CanUseNumberSequence = true;
            field.CanSetCommonOptions = true;
            field.CanSetMetaData = true;
        }

        /// <summary>
        /// In an Update upload, a unique field is forced to a plain value with number sequences and
        /// auto-increment dates off, and the value type is locked. Common options and metadata stay
        /// editable.
        /// </summary>
        private void ConfigureAsUpdateUniqueField(UploadFieldProperties field)
        {
            SetFieldValueType(field, UploadValueType.Value);
            field.IsNumberSequence = false;
            field.IsAutoIncrementDate = false;
            field.CanChangeValueType = false;
            field.CanUseNumberSequence = false;
            field.CanSetCommonOptions = true;
            field.CanSetMetaData = true;
        }

        /// <summary>
        /// Checks in order: company first, then a unique field in an Update upload, otherwise
        /// normal. A company field is never configured as unique.
        /// </summary>
        public void ConfigureUploadField(UploadFieldProperties field)
        {
            if (field.IsCompany)
            {
                ConfigureAsCompany(field);
            }
            else if (UploadType == UploadQueryType.Update && field.IsUnique)
            {
                ConfigureAsUpdateUniqueField(field);
            }
            else
            {
                ConfigureAsNormalField(field);
            }
        }

        /// <summary>
        /// The company field is forced to a plain value and every option is locked.
        /// </summary>
        private void ConfigureAsCompany(UploadFieldProperties field)
        {
            SetFieldValueType(field, UploadValueType.Value);
            field.IsNumberSequence = false;
            field.IsAutoIncrementDate = false;
            field.CanChangeValueType = false;
            field.CanUseNumberSequence = false;
            field.CanSetCommonOptions = false;
            field.CanSetMetaData = false;
        }

        /// <summary>
        /// In Update uploads, marking a field unique moves it to the position of the last other
        /// unique field, and unmarking moves it to the end; it is then reconfigured. For example,
        /// in [A(unique), B, C], marking C unique gives [C, A, B], and then unmarking A gives [C,
        /// B, A].
        /// </summary>
        public void SetUniqueField(NewField field, bool isUnique)
        {
            field.UploadProperties.IsUnique = isUnique;
            if (UploadType == UploadQueryType.Update)
            {
                NewField anchor;
                if (isUnique)
                {
                    anchor = UploadFields.LastOrDefault(item => item != field && item.UploadProperties.IsUnique) ?? field;
                }
                else
                {
                    anchor = UploadFields.LastOrDefault();
                }
                MoveField(field, anchor);
                ConfigureUploadField(field.UploadProperties);
            }
        }
    }

    /// <summary>
    /// One entry of a field's value list. Its display position comes from the owner through the
    /// callback.
    /// </summary>
    public class UploadValueViewModel : ViewModelBase
    {
        private string _value;

        public UploadValueViewModel(IUploadValueViewModelCallback callback)
        {
            Callback = callback;            
        }

        /// <summary>
        /// One-based position in the owner's list, so the first value shows 1. A value that is not
        /// in the list shows 0.
        /// </summary>
        public int DisplayIndex
        {
            get { return Callback.GetIndex(this) + 1; }
        }

        public IUploadValueViewModelCallback Callback { get; private set; }

        public string Value
        {
            // Reads null as an empty string, so bindings and the summary never see null.
            get { return _value ?? String.Empty; }
            set { Set(() => Value, ref _value, value); }
        }
    }
}
