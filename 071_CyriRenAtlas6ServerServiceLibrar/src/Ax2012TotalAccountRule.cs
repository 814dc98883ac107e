/*
 * Rewrites a ledger query whose MainAccount source is filtered on Type equal to "Total" and which
 * also filters a main account field. IsApplyRule checks both conditions. ApplyRule replaces the
 * account filter value with account ranges read from DimensionAttributeValueTotallingCriteria,
 * then drops the Type filter. The ranges come from a join query built per company, run through the
 * service, and cached per company in a shared static dictionary. Each result row becomes a
 * "From..To" range, negated with "!" when InvertTotalSign is "1". Field keys for reading those
 * rows are built lazily from a shared static data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.ServerServiceLibrary.AX;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    /// <summary>
    /// Класс преобразования счета вида "Итог" - замена критерия выбора записей "Тип = (итог)" диапазонами из DimensionAttributeValueTotallingCriteria.
    /// </summary>
    public class Ax2012TotalAccountRule : IServerQueryRule
    {
        #region Table and field names
        
        // ReSharper disable InconsistentNaming
        const string MainAccountTableName = "MainAccount";
        /// <summary>
        /// Type is the MainAccount field compared with "Total", ignoring case, in
        /// HasAccountTypeFilter. It is reused as a field name on DimAttributeMainAccount when the
        /// totals query is built.
        /// </summary>
        const string AccountTypeFieldName = "Type";
        const string AccountTypeTotalCriteria = "Total";
        /// <summary>
        /// Compared exactly, case-sensitively, with a field's ExtendedDataType attribute to
        /// recognise a main account number filter.
        /// </summary>
        const string MainAccountNumEdtName = "MainAccountNum";

        const string DimAttributeValueTotallingCriteriaTableName = "DimensionAttributeValueTotallingCriteria";
        const string FromValueFieldName = "FromValue";
        const string ToValueFieldName = "ToValue";
        const string InvertTotalSignFieldName = "InvertTotalSign";

        /// <summary>
        /// Field on the totalling criteria row that is joined to DimensionAttributeValue.RecId in
        /// GenerateMainAccountQuery.
        /// </summary>
        const string DimensionAttributeValueFieldName = "DimensionAttributeValue";

        const string DimAttributeValueTableName = "DimensionAttributeValue";

        const string DimAttributeValueRecIdField = "RecId";
        const string DimAttributeValueEntityInstanceField = "EntityInstance";

        /// <summary>
        /// Joined by Key to DimensionAttributeValue.EntityInstance; its Value column holds the
        /// account number that the caller's filter is applied to.
        /// </summary>
        const string DimAttributeMainAccountTableName = "DimAttributeMainAccount";
        const string DimAttributeMainAccountKeyField = "Key";
        const string DimAttributeMainAccountValueField = "Value";
        // ReSharper restore InconsistentNaming

        static string _fromValueFieldKey;
        /// <summary>
        /// Key used to read FromValue from query results, computed on first use from the field name
        /// and the shared static data source. A null or empty cached key is recomputed on the next
        /// access.
        /// </summary>
        static string FromValueFieldKey
        {
            get
            {
                return !string.IsNullOrEmpty(_fromValueFieldKey) ? _fromValueFieldKey :
                    _fromValueFieldKey = Field.CreateFieldKey(FromValueFieldName, DimAttributeValueTotallingCriteriaTable);                
            }
        }
        
        static string _toValueFieldKey;
        static string ToValueFieldKey
        {
            get
            {
                return !string.IsNullOrEmpty(_toValueFieldKey) ? _toValueFieldKey :
                    _toValueFieldKey = Field.CreateFieldKey(ToValueFieldName, DimAttributeValueTotallingCriteriaTable);
            }
        }

        static string _invertTotalSignFieldKey;
        static string InvertTotalSignFieldKey
        {
            get
            {
                return !string.IsNullOrEmpty(_invertTotalSignFieldKey) ? _invertTotalSignFieldKey :
                    _invertTotalSignFieldKey = Field.CreateFieldKey(InvertTotalSignFieldName, DimAttributeValueTotallingCriteriaTable);
            }
        }

        /// <summary>
        /// Shared data source used only to form the three result field keys; it is created once
        /// with an empty string and -1 and is never added to a query.
        /// </summary>
        static DataSource _dimAttributeValueTotallingCriteriaTable;
        static DataSource DimAttributeValueTotallingCriteriaTable
        {
            get
            {
                if (_dimAttributeValueTotallingCriteriaTable != null) 
                    return _dimAttributeValueTotallingCriteriaTable;

                return _dimAttributeValueTotallingCriteriaTable = DataSource.Create(DataSourceType.Table, DimAttributeValueTotallingCriteriaTableName,
                                                              string.Empty, -1);
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Инициализация экземпляра класса.
        /// </summary>
        /// <param name="axService">Экземпляр AtlasServerService.</param>
        /// <param name="sessionId">Идентификатор сессии на сервере Atlas.</param>
        /// <param name="company">id компании.</param>
        public Ax2012TotalAccountRule(AtlasServerService axService, Guid sessionId, string company)
        {
            // The service and session are used for the instance calls to IsApplyRule and
            // ApplyRule; the company used for filtering is read from the query itself.
            _axServerService = axService;
            _sessionId = sessionId;
            _company = company;
        }
        #endregion

        #region IServerQueryRule Members
        private readonly AtlasServerService _axServerService;
        private readonly Guid _sessionId;
        private readonly string _company;
        
        /// <summary>
        /// Holds the latest totals result per company across all instances; writes are guarded by
        /// locking the dictionary itself in GetTotalAccounts.
        /// </summary>
        static readonly Dictionary<string, IQueryResult> _totalAccountRecords = new Dictionary<string, IQueryResult>();

        /// <summary>
        /// Проверка применимости. Условием выполнения является наличие среди источников данных таблицы План счетов и фильтра в UI по полю Тип,
        /// в котором указано значение "Итог", и наличие фильтра по полю счета главной книги.
        /// </summary>
        /// <param name="query">Запрос.</param>
        /// <returns>Применимость.</returns>
        public bool IsApplyRule(ServerQuery query)
        {
            try
            {
                // The Type check runs first because it only inspects the query; the account field
                // check calls the service once per filter and is skipped by short-circuit when no
                // Total filter exists.
                return HasAccountTypeFilter(query) && HasMainAccountFilterField(query, _axServerService, _sessionId);
            }
            catch (Exception exception)
            {
                // Rewraps any failure with a rule-specific prefix, keeping the original as
                // InnerException.
                throw new Exception("AX2012TotalAccountRule: Exception in IsApplyRule: " + exception.Message, exception);
            }
        }

        /// <summary>
        /// Применение правила. Преобразование значения фильтра по счету.
        /// </summary>
        /// <param name="query">Запрос.</param>
        /// <returns>Результат применения.</returns>
        public bool ApplyRule(ServerQuery query)
        {
            try
            {
                // Conversion returns early when the account filter value is empty, yet the Type
                // filter is still removed afterwards. Either way the method reports true unless an
                // exception occurs.
                ConvertMainAccountFilter(query, _axServerService, _sessionId);
                RemoveAccountTypeFilter(query);
                return true;
            }
            catch (Exception exception)
            {
                throw new Exception("AX2012TotalAccountRule: Exception while applying rule: " + exception.Message, exception);
            }
        }

        /// <summary>
        /// Наличие фильтра по полю "Тип" в выборке плана счетов. 
        /// </summary>
        /// <param name="query">Запрос.</param>
        /// <returns>Наличие фильтра по полю "Тип" в выборке плана счетов. </returns>
        static bool HasAccountTypeFilter(ServerQuery query)
        {
            // Matches data sources named MainAccount whose non-DataAreaId filters contain Type
            // with a string value equal to "Total". A non-string value becomes null through the as
            // cast and never matches.
            var mainAccountDs =
                query.DataSourcesDict.Select(r => r.Value).ToList().Where(ds => ds.Name.Equals(MainAccountTableName)).
                    Where(ds => CompanyOperations.GetFiltersExceptDataAreaId(ds).FirstOrDefault(
                        filter =>
                        filter.Name.Equals(AccountTypeFieldName) &&
                        string.Equals(AccountTypeTotalCriteria, filter.Value as string, StringComparison.InvariantCultureIgnoreCase)) != null);

            return mainAccountDs.Any();
        }

        /// <summary>
        /// Наличие поля отбора по счету плана в выборке. 
        /// </summary>
        /// <param name="query">Запрос.</param>
        /// <param name="axService">Экземпляр AtlasServerService.</param>
        /// <param name="sessionId">Идентификатор сессии на сервере Atlas.</param>
        /// <returns>Наличие поля отбора по счету плана в выборке.</returns>
        static bool HasMainAccountFilterField(ServerQuery query, AtlasServerService axService, Guid sessionId)
        {
            return GetMainAccountFilterField(query, axService, sessionId) != null;
        }

        /// <summary>
        /// Walks the query's filters (DataAreaId excluded) in order and returns the first one whose
        /// field metadata marks it as a main account number, or null.
        /// </summary>
        public static Field GetMainAccountFilterField(ServerQuery query, AtlasServerService axService, Guid sessionId)
        {
            foreach (var filter in CompanyOperations.GetFiltersExceptDataAreaId(query))
            {
                var entity = axService.Entity(sessionId, filter.DsName, false);
                // A data source the service cannot describe ends the whole search with null, even
                // if later filters would match.
                if (entity == null)
                    return null;

                // Filters naming fields unknown to the entity metadata are skipped rather than
                // treated as failures.
                if (!entity.Fields.ContainsKey(filter.Name))
                    continue;

                var metaField = entity.Fields[filter.Name];

                string lookupSource;
                string dataType;

                // Either signal is enough: an ExtendedDataType of MainAccountNum, checked first,
                // or a LookupSource of DimAttributeMainAccount.
                if (metaField.Attributes.TryGetValue("ExtendedDataType", out dataType) &&
                    dataType.Equals(MainAccountNumEdtName))
                {
                    return filter;
                }
                
                if (metaField.Attributes.TryGetValue("LookupSource", out lookupSource) &&
                    lookupSource.Equals(DimAttributeMainAccountTableName))
                {
                    return filter;
                }
            }

            return null;
        }

        /// <summary>
        /// Удаление фильтра типа счета из запроса.
        /// </summary>
        /// <param name="query">Запрос.</param>
        public static void RemoveAccountTypeFilter(ServerQuery query)
        {
            // Only the first data source named MainAccount is cleaned, even if several carry the
            // Total filter.
            var mainAccountDs = query.DataSourcesDict.Values.FirstOrDefault(ds => ds.Name.Equals(MainAccountTableName));
            if (mainAccountDs != null)
            {
                // The first Type filter is removed whatever its value, by its key in RangeFields.
                var filterField =
                    CompanyOperations.GetFiltersExceptDataAreaId(mainAccountDs).FirstOrDefault(
                        field => field.Name.Equals(AccountTypeFieldName));

                if (filterField != null)
                    mainAccountDs.RangeFields.Remove(filterField.Key);
            }
        }

        /// <summary>
        /// Формируем запрос на получение диапазонов счетов-итогов из DimensionAttributeValueTotallingCriteria.
        /// </summary>
        /// <param name="company">id компании.</param>
        /// <param name="accountFilter">Фильтр по полю "счет" из форм</param>
        /// <returns>Сформированный запрос на получение диапазонов счетов-итогов из DimensionAttributeValueTotallingCriteria</returns>
        static ServerQuery GenerateMainAccountQuery(string company, string accountFilter)
        {
            // Builds a three-level query: totalling criteria, joined to DimensionAttributeValue by
            // DimensionAttributeValue = RecId, then left-joined to DimAttributeMainAccount by
            // EntityInstance = Key.
            var dimAttributeValueTotallingCriteriaQuery = new ServerQuery { QueryType = QueryType.Join };
            var dimAttributeValueTotallingCriteriaDs = DataSource.Create(DataSourceType.Table, DimAttributeValueTotallingCriteriaTableName,
                                                              string.Empty, -1);
            dimAttributeValueTotallingCriteriaQuery.AddDataSource(dimAttributeValueTotallingCriteriaDs);
            // Restricts the root table to the single company passed in; ConvertMainAccountFilter
            // calls this once per company.
            CompanyOperations.SetDataAreaId(dimAttributeValueTotallingCriteriaQuery, company);
            // FromValue, ToValue and InvertTotalSign are the columns ConvertMainAccountFilter
            // reads. DimensionAttributeValue is output so it can serve as the join field below.
            var fromValueField = FieldOutputField.Create(FromValueFieldName, Aggregation.None, false, "String", dimAttributeValueTotallingCriteriaDs);
            var toValueField = FieldOutputField.Create(ToValueFieldName, Aggregation.None, false, "String", dimAttributeValueTotallingCriteriaDs);
            var invertTotalSignField = FieldOutputField.Create(InvertTotalSignFieldName, Aggregation.None, false, "Enum", dimAttributeValueTotallingCriteriaDs);
            var dimensionAttributeValueField = FieldOutputField.Create(DimensionAttributeValueFieldName, 
                Aggregation.None, false, "Int64", dimAttributeValueTotallingCriteriaDs);

            dimAttributeValueTotallingCriteriaDs.OutputFields[fromValueField.Key] = fromValueField;
            dimAttributeValueTotallingCriteriaDs.OutputFields[toValueField.Key] = toValueField;
            dimAttributeValueTotallingCriteriaDs.OutputFields[invertTotalSignField.Key] = invertTotalSignField;
            dimAttributeValueTotallingCriteriaDs.OutputFields[dimensionAttributeValueField.Key] = dimensionAttributeValueField;

            // Attached with type Table, unlike the Left join used for DimAttributeMainAccount
            // further down.
            var dimensionAttributeValueDs = DataSource.CreateByFieldJoin(DataSourceType.Table, DimAttributeValueTableName,
                                                                         dimensionAttributeValueField,
                                                                         dimAttributeValueTotallingCriteriaDs,
                                                                         DimAttributeValueRecIdField);
            dimAttributeValueTotallingCriteriaQuery.AddDataSource(dimensionAttributeValueDs);

            var recIdField = FieldOutputField.Create(DimAttributeValueRecIdField, Aggregation.None, false, "Int64",
                                                     dimensionAttributeValueDs);
            var entityInstanceField = FieldOutputField.Create(DimAttributeValueEntityInstanceField,
                                                              Aggregation.None, false, "Int64",
                                                              dimensionAttributeValueDs);

            dimensionAttributeValueDs.OutputFields[recIdField.Key] = recIdField;
            dimensionAttributeValueDs.OutputFields[entityInstanceField.Key] = entityInstanceField;

            var dimAttributeMainAccountDs = DataSource.CreateByFieldJoin(DataSourceType.Left, DimAttributeMainAccountTableName,
                                                                         entityInstanceField, dimensionAttributeValueDs,
                                                                         DimAttributeMainAccountKeyField);
            dimAttributeValueTotallingCriteriaQuery.AddDataSource(dimAttributeMainAccountDs);

            var mainAccountField = FieldOutputField.Create(DimAttributeMainAccountValueField, Aggregation.None, false,
                                                           "String", dimAttributeMainAccountDs);
            dimAttributeMainAccountDs.OutputFields[mainAccountField.Key] = mainAccountField;

            // The caller's account filter text is applied as a range on
            // DimAttributeMainAccount.Value. ConvertMainAccountFilter already returns before this
            // point when the text is empty.
            if (!string.IsNullOrEmpty(accountFilter))
            {
                Field mainAccountFilter = new FieldString(accountFilter, dimAttributeMainAccountDs,
                                                          DimAttributeMainAccountValueField);

                dimAttributeMainAccountDs.RangeFields.Add(mainAccountFilter.Key, mainAccountFilter);
            }

            // Keeps only rows whose account has Type "Total". The indexer assignment overwrites
            // any existing range with the same key instead of throwing like Add.
            var totalAccountFilter = new FieldString(AccountTypeTotalCriteria, dimAttributeMainAccountDs,
                                                     AccountTypeFieldName);
            dimAttributeMainAccountDs.RangeFields[totalAccountFilter.Key] = totalAccountFilter;

            // Linking children after their fields are set completes the tree rooted at the
            // criteria table, which is the only source the caller reads from directly.
            dimensionAttributeValueDs.ChildDataSources[dimAttributeMainAccountDs.Key] = dimAttributeMainAccountDs;
            dimAttributeValueTotallingCriteriaDs.ChildDataSources[dimensionAttributeValueDs.Key] = dimensionAttributeValueDs;
            return dimAttributeValueTotallingCriteriaQuery;
        }

        /// <summary>
        /// Runs the query outside the lock and only holds the lock to store the result, replacing
        /// any earlier entry for the same company.
        /// </summary>
        static IQueryResult GetTotalAccounts(AtlasServerService axService, Guid sessionId, string company, string accountFilter)
        {
            var result = axService.RunQuery(sessionId, GenerateMainAccountQuery(company, accountFilter));
            lock (_totalAccountRecords)
            {
                _totalAccountRecords[company] = result;
            }
            
            return result;
        }

        /// <summary>
        /// Преобразование фильтра по счету из query: подстановка в query значений FromValue - ToValue из записей таблицы DimensionAttributeValueTotallingCriteria.
        /// </summary>
        /// <param name="query">Запрос.</param>
        /// <param name="axService">Экземпляр AtlasServerService.</param>
        /// <param name="sessionId">Идентификатор сессии на сервере Atlas.</param>
        public static void ConvertMainAccountFilter(ServerQuery query, AtlasServerService axService, Guid sessionId)
        {
            // Relies on IsApplyRule having found this filter; a null here, or a non-string value
            // in the cast below, throws and is wrapped by ApplyRule.
            var mainAccountFilter = GetMainAccountFilterField(query, axService, sessionId);
            // A missing DataAreaId becomes an empty string, so Split yields one empty company. For
            // example, "usmf,demf" runs two totals queries in that order.
            var company = CompanyOperations.GetDataAreaId(query);
            company = company ?? string.Empty;
            var accountFilter = (string)mainAccountFilter.Value;

            if (string.IsNullOrEmpty(accountFilter)) return;
            
            var accountFilters = new List<string>();
            foreach (var companyIndex in company.Split(','))
            {
                var totalAccounts = GetTotalAccounts(axService, sessionId, companyIndex, accountFilter);
                // The reader is initialised before the loop, and each result is read once, row by
                // row.
                totalAccounts.InitReader();

                while (totalAccounts.Read())
                {
                    // Missing values read as empty strings. For example, FromValue "4000" and
                    // ToValue "4999" give "4000..4999", and two empty values give "..".
                    var accountFilterValue = string.Format("{0}..{1}",
                                                           totalAccounts.GetStringValue(FromValueFieldKey,
                                                                                        System.Threading.Thread.
                                                                                            CurrentThread.CurrentCulture,
                                                                                        string.Empty),
                                                           totalAccounts.GetStringValue(ToValueFieldKey,
                                                                                        System.Threading.Thread.
                                                                                            CurrentThread.CurrentCulture,
                                                                                        string.Empty));

                    // An InvertTotalSign read as exactly "1" turns "4000..4999" into
                    // "!4000..4999"; any other text keeps the range positive.
                    if (totalAccounts.GetStringValue(InvertTotalSignFieldKey,
                                                     System.Threading.Thread.CurrentThread.CurrentCulture,
                                                     string.Empty).Equals("1"))
                    {
                        accountFilterValue = string.Format("!{0}", accountFilterValue);
                    }

                    // Removes duplicates across rows and companies while keeping first-seen order;
                    // the same range with and without "!" counts as two entries.
                    if (!accountFilters.Contains(accountFilterValue))
                    {
                        accountFilters.Add(accountFilterValue);
                    }
                }
            }
            // The filter object is changed in place, so the query now filters on, for example,
            // "4000..4999,!6000..6999". When no rows come back, the value becomes an empty string.
            mainAccountFilter.Value = String.Join(",", accountFilters.ToArray());
        }

        #endregion
    }
}
