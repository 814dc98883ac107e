/*
 * Writes financial dimension references onto an AX record being uploaded. It turns per-segment
 * values from an IQueryResult row into the record ids that AX 2012 stores in dimension fields.
 * UpdateDimensions is the entry point: it groups the incoming dimension fields by target field and
 * then takes one of three paths: budget lines, records that carry an account type (ledger plus
 * offset), or a plain path that sets every default and ledger dimension. The private helpers build
 * a dimension value set from segment values, resolve the main account and its account structure,
 * and combine these into a ledger dimension id. Most failed lookups are logged against data.Index
 * and leave the id at 0. Static caches hold the attribute list and each company's chart of
 * accounts for the process lifetime, and several steps switch the AX default company and restore
 * it afterwards.
 */
namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Microsoft.Dynamics.BusinessConnectorNet;
    using CyriRen.Atlas6.Common.Metadata;
    using CyriRen.Atlas6.Common.PCL;
    using CyriRen.Atlas6.Common.PCL.Query;
    using CyriRen.Atlas6.Common;
    using CyriRen.Atlas6.ServerServiceLibrary.AX.ResultExtractor;

    /// <summary>
    /// Helper methods for financial dimensions.
    /// </summary>
    public static class Dimension
    {
        /// <summary>
        /// AX table, view, class, method and field names that are passed as strings through the
        /// Business Connector; the values must match the AX application objects exactly.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_LEVEL_VALUE_VIEW = "DimensionAttributeLevelValueView";

        public const string DIMENSION_ATTRIBUTE_VALUE_SET_ITEM_VIEW = "DimensionAttributeValueSetItemView";

        public const string VALUE_COMBINATION_REC_ID = "ValueCombinationRecId";

        public const string DIMENSION_ATTRIBUTE_VALUE_SET = "DimensionAttributeValueSet";

        public const string DIMENSION_ATTRIBUTE_TABLE = "DimensionAttribute";

        public const string DIMENSION_ATTRIBUTE_NAME = "Name";

        /// <summary>
        /// Result key for the Name column of the DimensionAttribute table data source;
        /// GetDimensionAttributes reads the cached query result with it.
        /// </summary>
        public static readonly string DIMENSION_ATTRIBUTE_NAME_KEY = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, Dimension.DIMENSION_ATTRIBUTE_TABLE), Dimension.DIMENSION_ATTRIBUTE_NAME);

        public const string DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE = "BackingEntityType";

        public static readonly string DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE_KEY = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, Dimension.DIMENSION_ATTRIBUTE_TABLE), Dimension.DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE);

        public const string DIMENSION_ATTRIBUTE_VIEW_NAME = "ViewName";

        public static readonly string DIMENSION_ATTRIBUTE_VIEW_NAME_KEY = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, Dimension.DIMENSION_ATTRIBUTE_TABLE), Dimension.DIMENSION_ATTRIBUTE_VIEW_NAME);

        public const string DIMENSION_ATTRIBUTE = "DimensionAttribute";

        /// <summary>
        /// Built from DIMENSION_ATTRIBUTE, which holds the same text as DIMENSION_ATTRIBUTE_TABLE,
        /// so it addresses the RecId output field of the same data source as the other three keys.
        /// </summary>
        public static readonly string DIMENSION_ATTRIBUTE_REC_ID_KEY = Constants.CreateFieldKey(Constants.CreateDataSourceKey(DataSourceType.Table, Dimension.DIMENSION_ATTRIBUTE), "RecId");

        public const string DIMENSION_ATTRIBUTE_LEVEL_VALUE_VIEW_DISPLAY_VALUE = "DisplayValue";

        public const string LEDGER_JOURNAL_TRANS = "LedgerJournalTrans";

        public const string LEDGER_DIMENSION = "LedgerDimension";

        public const string OFFSET_LEDGER_DIMENSION = "OffsetLedgerDimension";

        public const string LEDGER_CHART_OF_ACCOUNTS_TABLE = "LedgerChartOfAccounts";

        public const string CURRENT_METHOD = "current";

        public const string ACCOUNT_TYPE = "AccountType";

        public const string OFFSET_ACCOUNT_TYPE = "OffsetAccountType";

        public const string DEFAULT_DIMENSION = "DefaultDimension";

        public const string OFFSET_DEFAULT_DIMENSION = "OffsetDefaultDimension";

        public const string DIMENSION_ATTRIBUTE_VALUE_SET_STORAGE_CLASS = "DimensionAttributeValueSetStorage";

        /// <summary>
        /// Suffix appended to a ledger dimension field name to find the output field holding its
        /// main account number, e.g. "OffsetLedgerDimension" + "_MainAccount" gives
        /// "OffsetLedgerDimension_MainAccount"; GetDefaultDimensionId skips fields ending with it.
        /// </summary>
        public const string MAIN_ACCOUNT_PATTERN = "_MainAccount";

        public const string FIND_METHOD = "find";

        public const string DIMENSION_ATTRIBUTE_VALUE_TABLE = "DimensionAttributeValue";

        public const string FIND_BY_DIMENSION_ATTRIBUTE_AND_VALUE_METHOD = "findByDimensionAttributeAndValue";

        public const string ADD_ITEM_METHOD = "addItem";

        public const string SAVE_METHOD = "save";

        public const string DIMENSION_HIERARCHY_TABLE = "DimensionHierarchy";

        public const string GET_ACCOUNT_STRUCTURE_METHOD = "getAccountStructure";

        public const string DIMENSION_DEFAULTING_ENGINE_CLASS = "DimensionDefaultingEngine";

        public const string GET_LEDGER_DIMENSIONS_FROM_ACCOUNT_AND_DIM_METHOD = "getLedgerDimensionFromAccountAndDim";

        public const string DIMENSION_STORAGE_CLASS = "DimensionStorage";

        public const string GET_DEFAULT_ACCOUNT_METHOD = "getDefaultAccount";

        public const string GET_DYNAMIC_ACCOUNT_METHOD = "getDynamicAccount";

        public const string MAIN_ACCOUNT_TABLE = "MainAccount";

        public const string FIND_BY_MAIN_ACCOUNT_ID = "findByMainAccountId";

        public const string BUDGET_TRANSACTION_LINE = "BudgetTransactionLine";

        public const string BUDGET_PLAN_LINE = "BudgetPlanLine";

        public const string BUDGET_TRANSACTION_MANAGER = "BudgetTransactionManager";

        public const string BUDGET_TRANSACTION_MANAGER_CONSTRUCT = "construct";

        public const string BUDGET_TRANSACTION_MANAGER_GET_LEDGER_DIMENSION_BUDGET = "getLedgerDimensionBudget";

        public const string ADVANCED_LEDGER_ENTRY_LINE = "AdvancedLedgerEntryLine";

        /// <summary>
        /// Format text with {0} for the ledger dimension id and {1} for the default dimension id;
        /// the formatted message is passed to getLedgerDimensionBudget in UpdateDimensions.
        /// </summary>
        public const string BUDGET_DIMENSION_CREATION_FAILED_MSG = "Failed to create dimensions for budgeting for ledger dimension {0} and default dimension {1}";

        /// <summary>
        /// Query result filled on the first GetDimensionAttributeList call and returned unchanged
        /// afterwards.
        /// </summary>
        private static IQueryResult _dimensionAttributeResult = null;

        /// <summary>
        /// Attribute list built once from _dimensionAttributeResult by GetDimensionAttributes and
        /// reused by every later call.
        /// </summary>
        private static IList<DimensionAttribute> _dimensionAttributes = null;

        /// <summary>
        /// Per-company cache of the LedgerChartOfAccounts RecId, keyed by the company id string;
        /// only non-zero ids are stored.
        /// </summary>
        private static Dictionary<string, long> _companyLedgerChartOfAccounts;

        /// <summary>
        /// Builds DimensionAttribute Query.
        /// </summary>
        /// <param name="axapta">Axapta instance.</param>
        /// <returns>returns the DimensionAttribute Query.</returns>
        private static IServerQuery DimensionAttributeQuery(Axapta axapta)
        {
            // Builds a single-table join query over DimensionAttribute with four output fields,
            // Name, BackingEntityType, ViewName and RecId, each taking its type and label from the
            // AOT metadata of that table.
            IServerQuery query = new ServerQuery();

            query.QueryType = QueryType.Join;
            DataSource dimensionAttributeDS = DataSource.Create(DataSourceType.Table, Dimension.DIMENSION_ATTRIBUTE_TABLE, string.Empty, -1);
            query.AddDataSource(dimensionAttributeDS);

            Entity dimensionAttributeTableEntity = AotFactory.AotTable(axapta, Dimension.DIMENSION_ATTRIBUTE_TABLE, false);
            FieldOutputField dimensionAttributeNameOutputField = FieldOutputField.Create(
                Dimension.DIMENSION_ATTRIBUTE_NAME,
                Aggregation.None,
                false,
                dimensionAttributeTableEntity.Fields[DIMENSION_ATTRIBUTE_NAME].Attributes["Type"],
                dimensionAttributeTableEntity.Fields[DIMENSION_ATTRIBUTE_NAME].Attributes["Label"],
                dimensionAttributeDS);
            // Sorting on Name makes the rows, and so the cached attribute list, come back in
            // ascending name order.
            dimensionAttributeNameOutputField.SortOrder = SortOrder.Ascending;
            dimensionAttributeDS.OutputFields.Add(dimensionAttributeNameOutputField.Key, dimensionAttributeNameOutputField);

            FieldOutputField backingEntityTypeOutputField = FieldOutputField.Create(
                Dimension.DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE,
                Aggregation.None,
                false,
                dimensionAttributeTableEntity.Fields[DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE].Attributes["Type"],
                dimensionAttributeTableEntity.Fields[DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE].Attributes["Label"],
                dimensionAttributeDS);
            dimensionAttributeDS.OutputFields.Add(backingEntityTypeOutputField.Key, backingEntityTypeOutputField);

            FieldOutputField viewNameOutputField = FieldOutputField.Create(
                Dimension.DIMENSION_ATTRIBUTE_VIEW_NAME,
                Aggregation.None,
                false,
                dimensionAttributeTableEntity.Fields[DIMENSION_ATTRIBUTE_VIEW_NAME].Attributes["Type"],
                dimensionAttributeTableEntity.Fields[DIMENSION_ATTRIBUTE_VIEW_NAME].Attributes["Label"],
                dimensionAttributeDS);
            dimensionAttributeDS.OutputFields.Add(viewNameOutputField.Key, viewNameOutputField);

            FieldOutputField recIdFieldOutputField = FieldOutputField.Create(
                "RecId",
                Aggregation.None,
                false,
                dimensionAttributeTableEntity.Fields["RecId"].Attributes["Type"],
                dimensionAttributeTableEntity.Fields["RecId"].Attributes["Label"],
                dimensionAttributeDS);
            dimensionAttributeDS.OutputFields.Add(recIdFieldOutputField.Key, recIdFieldOutputField);

            // IgnoreFilter is set to false before the query is resolved against the AX instance.
            query.Attributes[AtlasQueryAttributeName.IgnoreFilter] = bool.FalseString;
            // Called last, once the data source and all four output fields are in place.
            ServerUtility.ResolveIDs(query, axapta);

            return query;
        }

        /// <summary>
        /// Get the result of the DimensionAttribute query.
        /// </summary>
        /// <param name="axapta">Axapta instance.</param>
        /// <returns>returns the result of the DimensionAttribute query.</returns>
        private static IQueryResult GetDimensionAttributeList(Axapta axapta)
        {
            // The result is produced on the first call only; every later call returns the same
            // object, whatever axapta instance it is given.
            if (_dimensionAttributeResult == null)
            {
                IServerQuery query = Dimension.DimensionAttributeQuery(axapta);

                QueryBuilderState queryBuilderState;
                // The AX query and its QueryRun are disposed by the using blocks, so the result is
                // extracted while both are still alive.
                using (AxaptaObject axaptaQuery = AxaptaOperations.GetQuery(axapta, query, query.PrimaryDataSource, false, out queryBuilderState))
                {
                    using (AxaptaObject axaptaQueryRun = axapta.CreateAxaptaObject("QueryRun", axaptaQuery))
                    {
                        _dimensionAttributeResult = QueryResultExtractor.GenerateQueryResult(axapta, axaptaQueryRun, query, false, queryBuilderState);
                    }
                }
            }

            return _dimensionAttributeResult;
        }

        /// <summary>
        /// Get the posible dimension attributes list.
        /// </summary>
        /// <param name="axapta">Axapta instance.</param>
        /// <returns>returns list of posible dimension attributes.</returns>
        internal static IList<DimensionAttribute> GetDimensionAttributes(Axapta axapta)
        {
            // Filled on first use; later calls return the same list without going back to AX.
            if (_dimensionAttributes == null)
            {
                _dimensionAttributes = new List<DimensionAttribute>();
                IQueryResult dimensionAttributeResult = Dimension.GetDimensionAttributeList(axapta);
                // The reader is initialised before each full pass, so the loop reads the cached
                // result from its first row.
                dimensionAttributeResult.InitReader();

                while (dimensionAttributeResult.Read())
                {
                    // String columns fall back to an empty string when no value is present; RecId
                    // is taken as the raw value's text.
                    _dimensionAttributes.Add(
                        new DimensionAttribute
                        {
                            Name = dimensionAttributeResult.GetStringValue(DIMENSION_ATTRIBUTE_NAME_KEY, Thread.CurrentThread.CurrentCulture, string.Empty),
                            BackingEntityType = dimensionAttributeResult.GetStringValue(DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE_KEY, Thread.CurrentThread.CurrentCulture, string.Empty),
                            ViewName = dimensionAttributeResult.GetStringValue(DIMENSION_ATTRIBUTE_VIEW_NAME_KEY, Thread.CurrentThread.CurrentCulture, string.Empty),
                            RecId = dimensionAttributeResult.GetValue(DIMENSION_ATTRIBUTE_REC_ID_KEY).ToString()
                        });
                }
            }

            return _dimensionAttributes;
        }

        /// <summary>
        /// True only when the data source entity has at least one field flagged
        /// IsLedgerDimensionWithSegment and at least one field flagged IsLedgerActTypeField whose
        /// Name attribute equals "AccountType", ignoring case. bool.Parse throws if a flag
        /// attribute is present but is not "True" or "False" text.
        /// </summary>
        internal static bool hasLedgerDimensionAndDefaultDimensionAndAccountType(Axapta axapta, DataSource dataSource, IQueryResult data)
        {
            bool result = false;
            Entity entity = ServerUtility.DataSourceAot(axapta, dataSource);

            List<EntityField> ledgerDimensionList = new List<EntityField>();
            ledgerDimensionList = entity.Fields.Values.ToList().Where(r => r.Attributes.ContainsKey("IsLedgerDimensionWithSegment") && bool.Parse(r.Attributes["IsLedgerDimensionWithSegment"])).ToList();
            List<EntityField> ledgerActTypeField = new List<EntityField>();
            ledgerActTypeField = entity.Fields.Values.ToList().Where(r => r.Attributes.ContainsKey("IsLedgerActTypeField") && bool.Parse(r.Attributes["IsLedgerActTypeField"])).ToList();

            if (ledgerDimensionList.Count > 0 && ledgerActTypeField.Count > 0)
            {
                // A type field flagged but named, for example, "OffsetAccountType" does not count
                // here; only the main AccountType field enables the ledger and offset path.
                if (ledgerActTypeField.Where(r => r.Attributes.ContainsKey(Dimension.DIMENSION_ATTRIBUTE_NAME) && String.Compare(r.Attributes[Dimension.DIMENSION_ATTRIBUTE_NAME], ACCOUNT_TYPE, true) == 0).Count() > 0)
                {
                    result = true;
                }
            }
            return result;

        }

        /// <summary>
        /// Writes dimension ids onto record for the current row; on any data platform other than AX
        /// 2012 it does nothing. Which fields are written depends on the data source: budget lines
        /// get only LedgerDimension, account-type records get ledger and offset pairs, and all
        /// other sources get every grouped default and ledger dimension field.
        /// </summary>
        internal static void UpdateDimensions(Axapta axapta, AxaptaRecord record, IQueryResult data, DataSource dataSource, List<Field> dimensionFields, TransactionLog log)
        {
            if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                // Both dictionaries map a target field name, such as LedgerDimension or
                // DefaultDimension, to the segment fields that feed it; later branches pick
                // entries from them by those names.
                Dictionary<string, List<Field>> ledgerDimensionsDict = ServerUtility.ExtractLedgerDimensionFieldsByLedgerDimFieldName(axapta, dataSource, dimensionFields); // LedgerDimension, List of LedgerDimensionFields
                Dictionary<string, List<Field>> defaultDimensionsDict = ServerUtility.ExtractDefaultDimensionFieldsByDefaultDimFieldName(axapta, dataSource, dimensionFields); // DefaultDimension, List of ValueSetItems

                // Despite the variable name, this is the AOT table of whatever data source is
                // being written; its field ids are used for every set_Field call below.
                Entity ledgerJournalTrans = AotFactory.AotTable(axapta, dataSource.Name, false);

                if (dataSource.Name.Equals(Dimension.BUDGET_TRANSACTION_LINE, StringComparison.OrdinalIgnoreCase) || dataSource.Name.Equals(Dimension.BUDGET_PLAN_LINE, StringComparison.OrdinalIgnoreCase))
                {
                    if (ledgerDimensionsDict.ContainsKey(Dimension.LEDGER_DIMENSION))
                    {
                        // 0 when the data source has no AccountType output field.
                        int accountType = Dimension.GetAccountType(data, dataSource, Dimension.ACCOUNT_TYPE);
                        string companyDefaultBeforeSwitch = ServerUtility.CompanyDefaultGet(axapta);
                        // The chart of accounts is that of the current default company; no company
                        // switch happens on this path.
                        long ledgerChartofaccounts = Dimension.GetLedgerChartofAccountsRecId(axapta, companyDefaultBeforeSwitch);

                        // A default dimension of 0 is passed, so the ledger dimension is resolved
                        // from the main account alone; the segment values are built separately
                        // below and merged by the budget manager.
                        long ledgerDimensionId = Dimension.GetLedgerDimensionIdForLedgerJournalTrans(
                                                    axapta,
                                                    data,
                                                    dataSource,
                                                    0L,
                                                    Dimension.LEDGER_DIMENSION,
                                                    accountType,
                                                    ledgerChartofaccounts,
                                                    log);

                        // The same LedgerDimension segment fields are turned into a value set id;
                        // it is 0 if any value was not found.
                        long defaultDimensionId = GetDefaultDimensionId(
                                                        axapta,
                                                        data,
                                                        dataSource,
                                                        ledgerDimensionsDict[LEDGER_DIMENSION],
                                                        log);

                        AxaptaObject budgetTransactionManager = (AxaptaObject)axapta.CallStaticClassMethod(Dimension.BUDGET_TRANSACTION_MANAGER, Dimension.BUDGET_TRANSACTION_MANAGER_CONSTRUCT);
                        // The budget manager combines the two ids into the value stored in
                        // LedgerDimension, and the formatted message carries both ids.
                        record.set_Field(ledgerJournalTrans.Fields[Dimension.LEDGER_DIMENSION].Id, budgetTransactionManager.Call(Dimension.BUDGET_TRANSACTION_MANAGER_GET_LEDGER_DIMENSION_BUDGET, ledgerDimensionId, defaultDimensionId, string.Format(BUDGET_DIMENSION_CREATION_FAILED_MSG, ledgerDimensionId, defaultDimensionId)));
                    }
                }
                else if (hasLedgerDimensionAndDefaultDimensionAndAccountType(axapta, dataSource, data))
                {
                    // Shared by the ledger and offset blocks; each block sets it when it switches
                    // company and clears it in its finally after restoring.
                    bool hasDimensionCompany = false;

                    if (ledgerDimensionsDict.ContainsKey(Dimension.LEDGER_DIMENSION))
                    {
                        int ledgerDimensionAccountType = Dimension.GetAccountType(data, dataSource, Dimension.ACCOUNT_TYPE);
                        // The row's company comes from a "Company" output field; if that field is
                        // missing or empty the current default company is used and no switch
                        // happens.
                        string ledgerDimensionCompany = Dimension.GetDimensionCompany(data, dataSource, "Company");
                        string ledgerDimensionCompanyDefaultBeforeSwitch = ServerUtility.CompanyDefaultGet(axapta);
                        string defaultCompany = string.Empty;
                        if (string.IsNullOrEmpty(ledgerDimensionCompany))
                        {
                            ledgerDimensionCompany = ledgerDimensionCompanyDefaultBeforeSwitch;
                        }

                        // Example: default "usmf", row company "demf" gives defaultCompany "usmf"
                        // and switches AX to "demf"; the comparison ignores case, so "USMF"
                        // against "usmf" causes no switch.
                        if (!ledgerDimensionCompany.Equals(ledgerDimensionCompanyDefaultBeforeSwitch, StringComparison.OrdinalIgnoreCase))
                        {
                            using (AxaptaObject setAX = axapta.GetObject("Appl"))
                            {
                                defaultCompany = ledgerDimensionCompanyDefaultBeforeSwitch;
                                ledgerDimensionCompanyDefaultBeforeSwitch = ledgerDimensionCompany;
                                setAX.Call("setDefaultCompany", ledgerDimensionCompanyDefaultBeforeSwitch);
                                hasDimensionCompany = true;
                            }
                        }

                        try
                        {
                            // The value set must be built first because its id is an input to the
                            // ledger dimension below; with a non-ledger account type it is also
                            // written to DefaultDimension.
                            long defaultDimensionId = Dimension.SetDefaultDimensionForLedgerJournalTrans(
                                                               axapta,
                                                               record,
                                                               data,
                                                               dataSource,
                                                               ledgerDimensionsDict,
                                                               defaultDimensionsDict,
                                                               ledgerDimensionAccountType,
                                                               ledgerJournalTrans,
                                                               Dimension.LEDGER_DIMENSION,
                                                               Dimension.DEFAULT_DIMENSION,
                                                               log);

                            // The chart of accounts is looked up for the row's company, which at
                            // this point is also the AX default company, and is cached per
                            // company.
                            record.set_Field(ledgerJournalTrans.Fields[Dimension.LEDGER_DIMENSION].Id, Dimension.GetLedgerDimensionIdForLedgerJournalTrans(
                                                                                                                     axapta,
                                                                                                                     data,
                                                                                                                     dataSource,
                                                                                                                     defaultDimensionId,
                                                                                                                     Dimension.LEDGER_DIMENSION,
                                                                                                                     ledgerDimensionAccountType,
                                                                                                                     Dimension.GetLedgerChartofAccountsRecId(axapta, ledgerDimensionCompany),
                                                                                                                     log));
                        }
                        finally
                        {
                            // Restore the company that was default before the switch, so the offset
                            // block and later lines start from the caller's company, also when an
                            // exception escapes between the switch and here.
                            if (hasDimensionCompany)
                            {
                                using (AxaptaObject setAX = axapta.GetObject("Appl"))
                                {
                                    ledgerDimensionCompanyDefaultBeforeSwitch = defaultCompany;
                                    defaultCompany = string.Empty;
                                    setAX.Call("setDefaultCompany", ledgerDimensionCompanyDefaultBeforeSwitch);
                                    hasDimensionCompany = false;
                                }
                            }
                        }
                    }

                    // The offset pair is handled independently, after the ledger block has
                    // restored the caller's company.
                    if (ledgerDimensionsDict.ContainsKey(Dimension.OFFSET_LEDGER_DIMENSION))
                    {
                        // If the offset main account field exists but is empty, the whole offset
                        // block is skipped; if the field is missing, the block still runs and the
                        // ledger id lookup logs that a main account is required.
                        bool emptyMainAccountField = false;
                        Field mainAccountField = dataSource.OutputFields.Values.Where(field => field.Name.Equals(Dimension.OFFSET_LEDGER_DIMENSION + Dimension.MAIN_ACCOUNT_PATTERN)).FirstOrDefault();
                        if (mainAccountField != null)
                        {
                            emptyMainAccountField = string.IsNullOrEmpty(data.GetStringValue(mainAccountField.Key, Thread.CurrentThread.CurrentCulture, string.Empty));
                        }

                        if (!emptyMainAccountField)
                        {
                            // Same steps as the ledger block, but reading OffsetAccountType and
                            // OffsetCompany and writing OffsetLedgerDimension and
                            // OffsetDefaultDimension.
                            int offSetDimensionAccountType = Dimension.GetAccountType(data, dataSource, Dimension.OFFSET_ACCOUNT_TYPE);

                            string offsetDimensionCompany = Dimension.GetDimensionCompany(data, dataSource, "OffsetCompany");
                            string offSetDimensionCompanyDefaultBeforeSwitch = ServerUtility.CompanyDefaultGet(axapta);
                            string defaultCompany = string.Empty;
                            if (string.IsNullOrEmpty(offsetDimensionCompany))
                            {
                                offsetDimensionCompany = offSetDimensionCompanyDefaultBeforeSwitch;
                            }

                            // Only a company different from the current default, ignoring case,
                            // triggers a switch; the previous default is kept in defaultCompany
                            // for the finally block.
                            if (!offsetDimensionCompany.Equals(offSetDimensionCompanyDefaultBeforeSwitch, StringComparison.OrdinalIgnoreCase))
                            {
                                using (AxaptaObject setAX = axapta.GetObject("Appl"))
                                {
                                    defaultCompany = offSetDimensionCompanyDefaultBeforeSwitch;
                                    offSetDimensionCompanyDefaultBeforeSwitch = offsetDimensionCompany;
                                    setAX.Call("setDefaultCompany", offSetDimensionCompanyDefaultBeforeSwitch);
                                    hasDimensionCompany = true;
                                }
                            }

                            try
                            {
                                // Built before the offset ledger dimension because that call takes
                                // its id.
                                long defaultDimensionId = Dimension.SetDefaultDimensionForLedgerJournalTrans(
                                                               axapta,
                                                               record,
                                                               data,
                                                               dataSource,
                                                               ledgerDimensionsDict,
                                                               defaultDimensionsDict,
                                                               offSetDimensionAccountType,
                                                               ledgerJournalTrans,
                                                               Dimension.OFFSET_LEDGER_DIMENSION,
                                                               Dimension.OFFSET_DEFAULT_DIMENSION,
                                                               log);

                                // The chart of accounts comes from the offset company, which can
                                // differ from the company used for the main ledger dimension.
                                record.set_Field(ledgerJournalTrans.Fields[Dimension.OFFSET_LEDGER_DIMENSION].Id, Dimension.GetLedgerDimensionIdForLedgerJournalTrans(
                                                                                                                            axapta,
                                                                                                                            data,
                                                                                                                            dataSource,
                                                                                                                            defaultDimensionId,
                                                                                                                            Dimension.OFFSET_LEDGER_DIMENSION,
                                                                                                                            offSetDimensionAccountType,
                                                                                                                            Dimension.GetLedgerChartofAccountsRecId(axapta, offsetDimensionCompany),
                                                                                                                            log));
                            }
                            finally
                            {
                                // Restores the company saved before the offset switch, so later
                                // rows start from the caller's default.
                                if (hasDimensionCompany)
                                {
                                    using (AxaptaObject setAX = axapta.GetObject("Appl"))
                                    {
                                        offSetDimensionCompanyDefaultBeforeSwitch = defaultCompany;
                                        defaultCompany = string.Empty;
                                        setAX.Call("setDefaultCompany", offSetDimensionCompanyDefaultBeforeSwitch);
                                        hasDimensionCompany = false;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Each default dimension field gets the id of a value set built from its
                    // segment fields; the id is 0 if any segment value was not found.
                    foreach (KeyValuePair<string, List<Field>> defaultDimension in defaultDimensionsDict)
                    {
                        record.set_Field(ledgerJournalTrans.Fields[defaultDimension.Key].Id, Dimension.GetDefaultDimensionId(axapta, data, dataSource, defaultDimension.Value, log));
                    }

                    // Each ledger dimension is resolved from its main account only through
                    // getDefaultAccount; its other segment fields are not used on this path.
                    foreach (KeyValuePair<string, List<Field>> ledgerDimension in ledgerDimensionsDict)
                    {
                        record.set_Field(ledgerJournalTrans.Fields[ledgerDimension.Key].Id, Dimension.GetLedgerDimensionIdForDefaultAccount(axapta, data, dataSource, ledgerDimension.Key, log));
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the segment fields for a value set by account type: a Ledger type takes them
        /// from the ledger dimension entry and only returns the id, while any other type takes them
        /// from the matching default dimension entry and also writes the id to that field. The
        /// callers check that the ledger dimension key exists before calling.
        /// </summary>
        private static long SetDefaultDimensionForLedgerJournalTrans(Axapta axapta, AxaptaRecord record, IQueryResult data, DataSource dataSource,
                                    Dictionary<string, List<Field>> ledgerDimensionsDict, Dictionary<string, List<Field>> defaultDimensionsDict, int accountType,
                                    Entity ledgerJournalTrans, string ledgerDimensionFieldName, string defaultDimensionFieldName, TransactionLog log)
        {
            long defaultDimensionId = 0L;
            List<Field> dimensionFields = null;

            if (accountType == (int)AccountType.Ledger)
            {
                dimensionFields = ledgerDimensionsDict[ledgerDimensionFieldName];
            }
            else if (defaultDimensionsDict.ContainsKey(defaultDimensionFieldName))
            {
                // For a non-ledger type with no matching default dimension entry, dimensionFields
                // stays null and the method returns 0 without writing anything.
                dimensionFields = defaultDimensionsDict[defaultDimensionFieldName];
            }

            if (dimensionFields != null)
            {
                defaultDimensionId = Dimension.GetDefaultDimensionId(
                            axapta,
                            data,
                            dataSource,
                            dimensionFields,
                            log);
                // For a Ledger account the value set is folded into the ledger dimension by the
                // caller rather than being stored in its own field.
                if (accountType != (int)AccountType.Ledger)
                {
                    record.set_Field(ledgerJournalTrans.Fields[defaultDimensionFieldName].Id, defaultDimensionId);
                }
            }

            return defaultDimensionId;
        }

        /// <summary>
        /// Builds a DimensionAttributeValueSetStorage from the row's segment values and saves it,
        /// returning the saved id. Main account fields and empty values are skipped; e.g.
        /// Department "022" and an empty CostCenter add one item. Returns 0 off AX 2012, when the
        /// data source has no AOT entity, or when any value was not found.
        /// </summary>
        private static long GetDefaultDimensionId(Axapta axapta, IQueryResult data, DataSource dataSource, List<Field> defaultDimensionFields, TransactionLog log)
        {
            long defaultDimensionId = 0L;
            if (AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                // Tables and views are resolved separately because the segment fields' metadata
                // lives on the data source's own AOT entity.
                Entity dataSourceAot = dataSource.DataSourceType.Equals(DataSourceType.Table) ? AotFactory.AotTable(axapta, dataSource.Name, false) : AotFactory.AotView(axapta, dataSource.Name, false);
                if (dataSourceAot != null)
                {
                    using (AxaptaObject valueSetStorage = axapta.CreateAxaptaObject(Dimension.DIMENSION_ATTRIBUTE_VALUE_SET_STORAGE_CLASS))
                    {
                        bool foundDimensionAttributeRecordError = false;
                        foreach (Field defaultDimensionField in defaultDimensionFields)
                        {
                            if (!defaultDimensionField.Name.EndsWith(Dimension.MAIN_ACCOUNT_PATTERN))
                            {
                                string defaultDimensionValue = data.GetStringValue(defaultDimensionField.Key, Thread.CurrentThread.CurrentCulture, string.Empty);
                                if (!string.IsNullOrEmpty(defaultDimensionValue))
                                {
                                    // The field's AOT attribute DimensionAttributeRecId names the
                                    // attribute record; Int64.Parse throws if that attribute text
                                    // is not a number.
                                    using (AxaptaRecord dimensionAttribute = (AxaptaRecord)axapta.CallStaticRecordMethod(Dimension.DIMENSION_ATTRIBUTE_TABLE, Dimension.FIND_METHOD, Int64.Parse(dataSourceAot.Fields[defaultDimensionField.Name].Attributes["DimensionAttributeRecId"])))
                                    {
                                        // Looks up the value record for this attribute and the
                                        // row's text; the code treats a RecId of 0 as not found.
                                        using (AxaptaRecord dimensionAttributeValue = (AxaptaRecord)axapta.CallStaticRecordMethod(Dimension.DIMENSION_ATTRIBUTE_VALUE_TABLE, Dimension.FIND_BY_DIMENSION_ATTRIBUTE_AND_VALUE_METHOD, dimensionAttribute, defaultDimensionValue, false, true))
                                        {
                                            if (Int64.Parse(dimensionAttributeValue.get_Field("RecId").ToString()) == 0)
                                            {
                                                log.AddErrorMessage(data.Index, string.Format("{0} does not exist for {1}", defaultDimensionValue, defaultDimensionField.Name));
                                                foundDimensionAttributeRecordError = true;
                                                // continue moves on to the next field rather than
                                                // stopping, so every unknown value in the row is
                                                // logged before the save is skipped.
                                                continue;
                                            }

                                            valueSetStorage.Call(Dimension.ADD_ITEM_METHOD, dimensionAttributeValue);
                                        }
                                    }
                                }
                            }
                        }

                        // Save runs only when every non-empty value was found; if all values were
                        // empty it still runs with no items added.
                        if (!foundDimensionAttributeRecordError)
                        {
                            defaultDimensionId = Int64.Parse(valueSetStorage.Call(Dimension.SAVE_METHOD).ToString());
                        }
                    }
                }
            }

            return defaultDimensionId;
        }

        /// <summary>
        /// Finds the "&lt;field&gt;_MainAccount" output field and resolves its value: a Ledger type
        /// goes through account structure and default dimension, and any other type is treated as a
        /// dynamic account. For a dynamic account, defaultDimensionId and the chart of accounts are
        /// not used. A missing main account field is logged and gives 0.
        /// </summary>
        private static long GetLedgerDimensionIdForLedgerJournalTrans(Axapta axapta, IQueryResult data, DataSource dataSource, long defaultDimensionId, string ledgerDimensionFieldName, int accountType, long ledgerChartOfAccountsRecid, TransactionLog log)
        {
            long ledgerDimensionId = 0;
            Field mainAccountField = dataSource.OutputFields.Values.Where(field => field.Name.Equals(ledgerDimensionFieldName + Dimension.MAIN_ACCOUNT_PATTERN)).FirstOrDefault();
            if (mainAccountField == null)
            {
                log.AddErrorMessage(data.Index, string.Format("Main Account field is required to upload {0}.", ledgerDimensionFieldName));
            }
            else if (accountType == (int) AccountType.Ledger)
            {
                ledgerDimensionId = Dimension.GetLedgerDimensionIdForLedger(axapta, data, data.GetStringValue(mainAccountField.Key, Thread.CurrentThread.CurrentCulture, string.Empty), defaultDimensionId, ledgerChartOfAccountsRecid, log);
            }
            else
            {
                ledgerDimensionId = Dimension.GetLedgerDimensionIdForDynamicAccount(axapta, data.GetStringValue(mainAccountField.Key, Thread.CurrentThread.CurrentCulture, string.Empty), accountType);
            }
            return ledgerDimensionId;
        }

        /// <summary>
        /// Returns 0 when the named output field is absent; Int32.Parse throws if the value's text
        /// is not an integer.
        /// </summary>
        private static int GetAccountType(IQueryResult data, DataSource dataSource, string accountTypeFieldName)
        {
            Field accountTypeField = dataSource.OutputFields.Values.Where(field => field.Name.Equals(accountTypeFieldName)).FirstOrDefault();
            int accountType = 0;
            if (accountTypeField != null)
            {
                accountType = Int32.Parse(data.GetValue(accountTypeField.Key).ToString());
            }

            return accountType;
        }

        /// <summary>
        /// Returns an empty string when the named output field is absent, otherwise the text of its
        /// raw value.
        /// </summary>
        private static string GetDimensionCompany(IQueryResult data, DataSource dataSource, string companyFieldName)
        {
            Field dimensionCompanyField = dataSource.OutputFields.Values.Where(field => field.Name.Equals(companyFieldName)).FirstOrDefault();
            string dimensionCompanyValue = string.Empty;
            if (dimensionCompanyField != null)
            {
                dimensionCompanyValue = data.GetValue(dimensionCompanyField.Key).ToString();
            }

            return dimensionCompanyValue;
        }

        /// <summary>
        /// Returns the chart of accounts RecId for a company. On a cache miss it switches the AX
        /// default company to dataareaId, calls LedgerChartOfAccounts::current, and restores the
        /// previous company in finally even if the call throws.
        /// </summary>
        private static long GetLedgerChartofAccountsRecId(Axapta axapta, string dataareaId)
        {
            long ledgerChartOfAccounts = 0L;

            if (_companyLedgerChartOfAccounts == null)
            {
                _companyLedgerChartOfAccounts = new Dictionary<string, long>();
            }

            // The lock covers both the cache lookup and the temporary company switch, so
            // concurrent misses run one at a time.
            lock (_companyLedgerChartOfAccounts)
            {
                if (!_companyLedgerChartOfAccounts.TryGetValue(dataareaId, out ledgerChartOfAccounts))
                {
                    using (AxaptaObject setAX = axapta.GetObject("Appl"))
                    {
                        string defaultCompanyBeforeSwitch = ServerUtility.CompanyDefaultGet(axapta);

                        // This comparison is ordinal and case-sensitive, unlike the
                        // case-insensitive checks in UpdateDimensions, so "USMF" against "usmf"
                        // still switches and switches back.
                        if (defaultCompanyBeforeSwitch != dataareaId)
                        {
                            setAX.Call("setDefaultCompany", dataareaId);
                        }

                        try
                        {
                            ledgerChartOfAccounts = Int64.Parse(axapta.CallStaticRecordMethod(Dimension.LEDGER_CHART_OF_ACCOUNTS_TABLE, Dimension.CURRENT_METHOD).ToString());

                            // A zero result is returned but not cached, so the next call for the
                            // same company asks AX again.
                            if (ledgerChartOfAccounts != 0)
                            {
                                _companyLedgerChartOfAccounts.Add(dataareaId, ledgerChartOfAccounts);
                            }
                        }
                        finally
                        {
                            if (defaultCompanyBeforeSwitch != dataareaId)
                            {
                                setAX.Call("setDefaultCompany", defaultCompanyBeforeSwitch);
                            }
                        }
                    }
                }
            }

            return ledgerChartOfAccounts;
        }

        /// <summary>
        /// Resolves the main account, then its account structure through
        /// DimensionHierarchy::getAccountStructure, and lets DimensionDefaultingEngine combine the
        /// main account, structure and default dimension. It returns 0 if either lookup gives 0; a
        /// missing structure is logged here, and a missing main account is logged by
        /// GetMainAccountId.
        /// </summary>
        private static long GetLedgerDimensionIdForLedger(Axapta axapta, IQueryResult data, string mainAccountNum, long defaultDimensionId, long ledgerChartOfAccountsRecid, TransactionLog log)
        {
            long ledgerDimensionId = 0;

            long mainAccount = Dimension.GetMainAccountId(axapta, data, mainAccountNum, ledgerChartOfAccountsRecid, log);

            if (mainAccount != 0)
            {
                long accountStructure = Int64.Parse(axapta.CallStaticRecordMethod(Dimension.DIMENSION_HIERARCHY_TABLE, Dimension.GET_ACCOUNT_STRUCTURE_METHOD, mainAccount).ToString());
                if (accountStructure == 0)
                {
                    log.AddErrorMessage(data.Index, string.Format("Cannot find Account Structure for Main Account {0}", mainAccountNum));
                }
                else
                {
                    ledgerDimensionId = Int64.Parse(axapta.CallStaticClassMethod(Dimension.DIMENSION_DEFAULTING_ENGINE_CLASS, Dimension.GET_LEDGER_DIMENSIONS_FROM_ACCOUNT_AND_DIM_METHOD, mainAccount, accountStructure, defaultDimensionId).ToString());
                }
            }

            return ledgerDimensionId;
        }

        /// <summary>
        /// Resolves the main account without a chart of accounts and returns
        /// DimensionStorage::getDefaultAccount for it; a missing main account field or an unknown
        /// account gives 0 with a logged error.
        /// </summary>
        private static long GetLedgerDimensionIdForDefaultAccount(Axapta axapta, IQueryResult data, DataSource dataSource, string ledgerDimensionFieldName, TransactionLog log)
        {
            long ledgerDimensionId = 0L;
            Field mainAccountField = dataSource.OutputFields.Values.Where(field => field.Name.Equals(ledgerDimensionFieldName + Dimension.MAIN_ACCOUNT_PATTERN)).FirstOrDefault();
            if (mainAccountField == null)
            {
                log.AddErrorMessage(data.Index, string.Format("Main Account field is required to upload {0}.", ledgerDimensionFieldName));
            }
            else
            {
                // Passing 0 as the chart of accounts selects the single-argument
                // findByMainAccountId lookup in GetMainAccountId.
                long mainAccount = Dimension.GetMainAccountId(axapta, data, data.GetStringValue(mainAccountField.Key, Thread.CurrentThread.CurrentCulture, string.Empty), 0L, log);

                if (mainAccount != 0)
                {
                    ledgerDimensionId = Int64.Parse(axapta.CallStaticClassMethod(Dimension.DIMENSION_STORAGE_CLASS, Dimension.GET_DEFAULT_ACCOUNT_METHOD, mainAccount).ToString());
                }
            }

            return ledgerDimensionId;
        }

        /// <summary>
        /// Returns the id from DimensionStorage::getDynamicAccount for the account number and type;
        /// unlike the ledger path it does not check for or log a zero result.
        /// </summary>
        private static long GetLedgerDimensionIdForDynamicAccount(Axapta axapta, string accountNum, int accountType)
        {
            return Int64.Parse(axapta.CallStaticClassMethod(Dimension.DIMENSION_STORAGE_CLASS, Dimension.GET_DYNAMIC_ACCOUNT_METHOD, accountNum, accountType).ToString());
        }

        /// <summary>
        /// With a chart of accounts of 0, findByMainAccountId is called with the number alone;
        /// otherwise it is called with the number, false and the chart RecId. A RecId of 0 is
        /// logged for the row and returned as 0.
        /// </summary>
        private static long GetMainAccountId(Axapta axapta, IQueryResult data, string mainAccountNum, long ledgerChartOfAccountsRecid, TransactionLog log)
        {
            using (AxaptaRecord record = ledgerChartOfAccountsRecid == 0 ? (AxaptaRecord)axapta.CallStaticRecordMethod(Dimension.MAIN_ACCOUNT_TABLE, Dimension.FIND_BY_MAIN_ACCOUNT_ID, mainAccountNum) : (AxaptaRecord)axapta.CallStaticRecordMethod(Dimension.MAIN_ACCOUNT_TABLE, Dimension.FIND_BY_MAIN_ACCOUNT_ID, mainAccountNum, false, ledgerChartOfAccountsRecid))
            {
                long mainAccountId = Int64.Parse(record.get_Field("RecId").ToString());

                if (mainAccountId == 0)
                {
                    log.AddErrorMessage(data.Index, string.Format("{0} {1} does not exist", Dimension.MAIN_ACCOUNT_TABLE, mainAccountNum));
                }

                return mainAccountId;
            }
        }
    }
}
