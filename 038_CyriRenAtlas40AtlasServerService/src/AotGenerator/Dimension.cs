namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    using System;
    using System.Collections.Generic;
    using CyriRen.Atlas40.AtlasCommon;
    using CyriRen.Atlas40.AtlasCommon.AxType;
    using CyriRen.Atlas40.AtlasCommon.Type;
    using CyriRen.Atlas40.AtlasServerServiceLibrary.ResultExtractor;
    using Microsoft.Dynamics.BusinessConnectorNet;
    using System.Linq;
    /// <summary>
    /// A dimension related utility class.
    /// </summary>
    public static class Dimension
    {
        #region Constants
        // Table Names
        /// <summary>
        /// DimensionAttributeLevelValueView view.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_LEVEL_VALUE_VIEW = "DimensionAttributeLevelValueView";

        /// <summary>
        /// DimensionAttributeValueSetItemView view.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_VALUE_SET_ITEM_VIEW = "DimensionAttributeValueSetItemView";

        /// <summary>
        /// Value combination RecId field in the DimensionAttributeValueSetItemView view.
        /// </summary>
        public const string VALUE_COMBINATION_REC_ID = "ValueCombinationRecId";

        /// <summary>
        /// DimensionAttributeValueSet table.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_VALUE_SET = "DimensionAttributeValueSet";

        /// <summary>
        /// DimensionAttribute table.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_TABLE = "DimensionAttribute";
        
        /// <summary>
        /// Name field in the DimensionAttribute table.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_NAME = "Name";
        public const string DIMENSION_ATTRIBUTE_NAME_KEY = "Table.DimensionAttribute.Name";

        /// <summary>
        /// BackingEntityType field in the DimensionAttribute table.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE = "BackingEntityType";
        public const string DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE_KEY = "Table.DimensionAttribute.BackingEntityType";

        /// <summary>
        /// ViewName field in the DimensionAttribute table.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_VIEW_NAME = "ViewName";
        public const string DIMENSION_ATTRIBUTE_VIEW_NAME_KEY = "Table.DimensionAttribute.ViewName";

        /// <summary>
        /// DimensionAttribute table.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE = "DimensionAttribute";
        public const string DIMENSION_ATTRIBUTE_REC_ID_KEY = "Table.DimensionAttribute.RecId";

        /// <summary>
        /// DimensionAttributeLevelValueView view DisplayValue field.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_LEVEL_VALUE_VIEW_DISPLAY_VALUE = "DisplayValue";

        /// <summary>
        /// LedgerJournalTrans table.
        /// </summary>
        public const string LEDGER_JOURNAL_TRANS = "LedgerJournalTrans";

        /// <summary>
        /// The ledger dimension field name.
        /// </summary>
        public const string LEDGER_DIMENSION = "LedgerDimension";

        /// <summary>
        /// The offset ledger dimension field name.
        /// </summary>
        public const string OFFSET_LEDGER_DIMENSION = "OffsetLedgerDimension";

        /// <summary>
        /// The chart of accounts table.
        /// </summary>
        public const string LEDGER_CHART_OF_ACCOUNTS_TABLE = "LedgerChartOfAccounts";

        /// <summary>
        /// The current method for a Microsoft Dynamics AX table.
        /// </summary>
        public const string CURRENT_METHOD = "current";

        /// <summary>
        /// The account type field name.
        /// </summary>
        public const string ACCOUNT_TYPE = "AccountType";

        /// <summary>
        /// The offset account type field name.
        /// </summary>
        public const string OFFSET_ACCOUNT_TYPE = "OffsetAccountType";

        /// <summary>
        /// The default dimension field name.
        /// </summary>
        public const string DEFAULT_DIMENSION = "DefaultDimension";

        /// <summary>
        /// The offset default dimension field name.
        /// </summary>
        public const string OFFSET_DEFAULT_DIMENSION = "OffsetDefaultDimension";

        /// <summary>
        /// The DimensionAttributeValueSetStorage class.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_VALUE_SET_STORAGE_CLASS = "DimensionAttributeValueSetStorage";

        /// <summary>
        /// The main account pattern.
        /// </summary>
        public const string MAIN_ACCOUNT_PATTERN = "_MainAccount";

        /// <summary>
        /// The find method.
        /// </summary>
        public const string FIND_METHOD = "find";

        /// <summary>
        /// DimensionAttributeValue table.
        /// </summary>
        public const string DIMENSION_ATTRIBUTE_VALUE_TABLE = "DimensionAttributeValue";

        /// <summary>
        /// The find by dimension attribute value method.
        /// </summary>
        public const string FIND_BY_DIMENSION_ATTRIBUTE_AND_VALUE_METHOD = "findByDimensionAttributeAndValue";

        /// <summary>
        /// The add item method.
        /// </summary>
        public const string ADD_ITEM_METHOD = "addItem";

        /// <summary>
        /// The save method.
        /// </summary>
        public const string SAVE_METHOD = "save";

        /// <summary>
        /// The up and down hierarchy table.
        /// </summary>
        public const string DIMENSION_HIERARCHY_TABLE = "DimensionHierarchy";

        /// <summary>
        /// The getAccountStructure method.
        /// </summary>
        public const string GET_ACCOUNT_STRUCTURE_METHOD = "getAccountStructure";

        /// <summary>
        /// The dimension defaulting engine class.
        /// </summary>
        public const string DIMENSION_DEFAULTING_ENGINE_CLASS = "DimensionDefaultingEngine";

        /// <summary>
        /// The GetLedgerDimensionIdForLedgerAccount method.
        /// </summary>
        public const string GET_LEDGER_DIMENSIONS_FROM_ACCOUNT_AND_DIM_METHOD = "getLedgerDimensionFromAccountAndDim";

        /// <summary>
        /// The dimension storage class.
        /// </summary>
        public const string DIMENSION_STORAGE_CLASS = "DimensionStorage";

        /// <summary>
        /// The get default account method.
        /// </summary>
        public const string GET_DEFAULT_ACCOUNT_METHOD = "getDefaultAccount";

        /// <summary>
        /// The get dynamic account method.
        /// </summary>
        public const string GET_DYNAMIC_ACCOUNT_METHOD = "getDynamicAccount";

        /// <summary>
        /// The main account table
        /// </summary>
        public const string MAIN_ACCOUNT_TABLE = "MainAccount";

        /// <summary>
        /// The find by main account id method for main account table.
        /// </summary>
        public const string FIND_BY_MAIN_ACCOUNT_ID = "findByMainAccountId";

        /// <summary>
        /// The budget transaction line table name.
        /// </summary>
        public const string BUDGET_TRANSACTION_LINE = "BudgetTransactionLine";

        /// <summary>
        /// The budget transaction manager table name.
        /// </summary>
        public const string BUDGET_TRANSACTION_MANAGER = "BudgetTransactionManager";

        /// <summary>
        /// The budget transaction manager construct method.
        /// </summary>
        public const string BUDGET_TRANSACTION_MANAGER_CONSTRUCT = "construct";

        /// <summary>
        /// The budget transaction manager getLedgerDimensionBudget method.
        /// </summary>
        public const string BUDGET_TRANSACTION_MANAGER_GET_LEDGER_DIMENSION_BUDGET = "getLedgerDimensionBudget";

        /// <summary>
        /// The message used when the budget dimensions cannot be created.
        /// </summary>
        public const string BUDGET_DIMENSION_CREATION_FAILED_MSG = "Failed to create dimensions for budgeting for ledger dimension {0} and default dimension {1}";

        /// <summary>
        /// The advanced ledger entry line table name.
        /// </summary>
        public const string ADVANCED_LEDGER_ENTRY_LINE = "AdvancedLedgerEntryLine";
        #endregion Constants

        #region Private fields
        /// <summary>
        /// A query to get the dimension attribute list.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta instance.
        /// </param>
        /// <returns>
        /// The query to get dimension attribute.
        /// </returns>
        private static IQuery DimensionAttributeQuery(Axapta axapta)
        {
            // Builds a query over DimensionAttribute returning Name (sorted ascending),
            // BackingEntityType, ViewName and RecId. Field types and labels come from the AOT
            // metadata.
            IQuery query = new QueryImpl {QueryType = QueryType.JoinMode};
            DataSource dataSource = new DataSource(DataSourceType.Table, DIMENSION_ATTRIBUTE);
            query.AddDataSource(dataSource);
            Aot aotTable = AotFactory.AotTable(axapta, DIMENSION_ATTRIBUTE, false);

            FieldOutputField fieldOutputField = new FieldOutputField(DIMENSION_ATTRIBUTE_NAME, Aggregation.None, false, aotTable.Fields[DIMENSION_ATTRIBUTE_NAME].Attributes["Type"], aotTable.Fields[DIMENSION_ATTRIBUTE_NAME].Attributes["Label"], dataSource) { SortOrder = SortOrder.Ascending };
            dataSource.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            fieldOutputField = new FieldOutputField(DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE, Aggregation.None, false, aotTable.Fields[DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE].Attributes["Type"], aotTable.Fields[DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE].Attributes["Label"], dataSource);
            dataSource.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            fieldOutputField = new FieldOutputField(DIMENSION_ATTRIBUTE_VIEW_NAME, Aggregation.None, false, aotTable.Fields[DIMENSION_ATTRIBUTE_VIEW_NAME].Attributes["Type"], aotTable.Fields[DIMENSION_ATTRIBUTE_VIEW_NAME].Attributes["Label"], dataSource);
            dataSource.OutputFields.Add(fieldOutputField.Key, fieldOutputField);
            fieldOutputField = new FieldOutputField("RecId", Aggregation.None, false, aotTable.Fields["RecId"].Attributes["Type"], aotTable.Fields["RecId"].Attributes["Label"], dataSource);
            dataSource.OutputFields.Add(fieldOutputField.Key, fieldOutputField);

            // AutoRetrieveMasterQueryResult is set to false before the table and field IDs are
            // resolved against the AOT.
            query.Attributes[AtlasQueryAttributeName.AutoRetrieveMasterQueryResult] = bool.FalseString;
            ServerUtility.ResolveIDs(query, axapta);
            return query;
        }

        /// <summary>
        /// The dimension attribute query result.
        /// </summary>
        private static IQueryResult _dimensionAttributeResult;

        /// <summary>
        /// The dimension attributes.
        /// </summary>
        private static IList<DimensionAttribute> _dimensionAttributes;
        #endregion

        #region Private static methods
        /// <summary>
        /// Query dimension attribute list data.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta instance.
        /// </param>
        /// <returns>
        /// The dimension attribute list.
        /// </returns>
        private static IQueryResult GetDimensionAttributeList(Axapta axapta)
        {
            // The result is cached in a static field on first use and is never refreshed. Every
            // later call reuses it, whatever Axapta instance is passed.
            if (_dimensionAttributeResult == null)
            {
                IQuery query = DimensionAttributeQuery(axapta);
                using (AxaptaObject axaptaQueryObject = AxaptaOperations.GetQuery(axapta, query, query.PrimaryDataSource, false))
                {
                    using (AxaptaObject axaptaQueryRunObject = axapta.CreateAxaptaObject("QueryRun", axaptaQueryObject))
                    {
                        _dimensionAttributeResult = QueryResultExtractor.GenerateQueryResult(axapta, axaptaQueryRunObject, (Query)query, false);
                    }
                }
            }
            return _dimensionAttributeResult;
        }

        /// <summary>
        /// A wrapper method to query data for dimension attribute and extract it to a dimension attribute's list.
        /// </summary>
        /// <param name="axapta">
        /// An Axapta object.
        /// </param>
        /// <returns>
        /// A dimension attribute list.
        /// </returns>
        internal static IList<DimensionAttribute> GetDimensionAttributes(Axapta axapta)
        {
            // Built once from the cached query result. An empty result leaves an empty list, and
            // that empty list is still cached.
            if (_dimensionAttributes == null)
            {
                List<DimensionAttribute> dimensionAttributes = new List<DimensionAttribute>();
                IQueryResult dimensionAttribute = GetDimensionAttributeList(axapta);
                // InitReader resets the cached result's cursor, so it can be read again after an
                // earlier pass.
                dimensionAttribute.InitReader();
                while (dimensionAttribute.Read())
                {
                    dimensionAttributes.Add(new DimensionAttribute
                    {
                        Name = dimensionAttribute.GetStringValue(DIMENSION_ATTRIBUTE_NAME_KEY),
                        BackingEntityType = dimensionAttribute.GetStringValue(DIMENSION_ATTRIBUTE_BACKING_ENTITY_TYPE_KEY),
                        ViewName = dimensionAttribute.GetStringValue(DIMENSION_ATTRIBUTE_VIEW_NAME_KEY),
                        RecId = dimensionAttribute.GetValue(DIMENSION_ATTRIBUTE_REC_ID_KEY).ToString(),
                    });
                }

                _dimensionAttributes = dimensionAttributes;
            }

            return _dimensionAttributes;
        }

        /// <summary>
        /// Whether the data source has both LedgerDimension and AccountType fields. This is returns true for the 
        /// "updatable" table LedgerJournalTrans, which inherits the LedgerDimension, but NOT for the 
        /// updatable dimension fields "Department" etc. .
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="dataSource">
        /// The updatable data source.
        /// </param>
        /// <param name="data">
        /// The current query data.
        /// </param>
        /// <returns>
        /// Whether the data source has both LedgerDimension and AccountType fields.
        /// </returns>
        internal static bool hasLedgerDimensionAndDefaultDimensionAndAccountType(Axapta axapta, DataSource dataSource, IQueryResult data)
        {
            // Despite the method's name, DefaultDimension fields are not checked. Only the
            // ledger-dimension and account-type markers are tested.
            bool hasLedgerDimensionAndDefaultDimensionAndAccountType = false;

            Aot dataSourceAot = ServerUtility.DataSourceAot(axapta, dataSource);

            List<AxField> axFieldLedgerDim = new List<AxField>();
            // The metadata attributes are parsed with bool.Parse, so any value other than "True"
            // or "False" (case-insensitive) throws.
            axFieldLedgerDim = dataSourceAot.Fields.Values.ToList().Where(r => r.Attributes.ContainsKey("IsLedgerDimensionWithSegment") && bool.Parse(r.Attributes["IsLedgerDimensionWithSegment"])).ToList();

            List<AxField> axFieldAccountType = new List<AxField>();
            axFieldAccountType = dataSourceAot.Fields.Values.ToList().Where(r => r.Attributes.ContainsKey("IsLedgerActTypeField") && bool.Parse(r.Attributes["IsLedgerActTypeField"])).ToList();

            if (axFieldLedgerDim.Count > 0 && axFieldAccountType.Count > 0)
            {
                // At least one ledger dimension field is required, plus an account-type field
                // whose Name attribute is AccountType, compared without regard to case. Having
                // only OffsetAccountType does not qualify.
                if (axFieldAccountType.Where(r => r.Attributes.ContainsKey(Dimension.DIMENSION_ATTRIBUTE_NAME) && string.Compare(r.Attributes[Dimension.DIMENSION_ATTRIBUTE_NAME], Dimension.ACCOUNT_TYPE, true) == 0).Count() > 0)
                {
                    hasLedgerDimensionAndDefaultDimensionAndAccountType = true;
                }
            }

            return hasLedgerDimensionAndDefaultDimensionAndAccountType;
        }

        /// <summary>
        /// Update the ledger and default dimensions properly.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="record">
        /// The record currently being updated.
        /// </param>
        /// <param name="data">
        /// The current query data.
        /// </param>
        /// <param name="dataSource">
        /// The updatable data source.
        /// </param>
        /// <param name="dimensionFields">
        /// All the information about the updatable dimension fields.
        /// </param>
        /// <param name="log">
        /// The log to keep track of success and failures of each row.
        /// </param>
        internal static void UpdateDimensions(Axapta axapta, AxaptaRecord record, IQueryResult data, DataSource dataSource, List<Field> dimensionFields, TransactionLog log)
        {
            // Ledger Dimension logic is truly valid starting from AX2012.
            if (CyriRen.Atlas40.AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                Dictionary<string, List<Field>> ledgerDimensionFieldsByLedgerDimensionFieldName = ServerUtility.ExtractLedgerDimensionFieldsByLedgerDimFieldName(axapta, dataSource, dimensionFields);
                Dictionary<string, List<Field>> defaultDimensionFieldsByDefaultDimensionFieldName = ServerUtility.ExtractDefaultDimensionFieldsByDefaultDimFieldName(axapta, dataSource, dimensionFields);
                Aot ledgerJournalTransAot = AotFactory.AotTable(axapta, dataSource.Name, false);

                // Non "updatable" tables like BudgetTransactionLine
                if (dataSource.Name.Equals(Dimension.BUDGET_TRANSACTION_LINE, StringComparison.OrdinalIgnoreCase))
                {
                    //Update ledger dimension for budget transaction line manually
                    if (ledgerDimensionFieldsByLedgerDimensionFieldName.ContainsKey(Dimension.LEDGER_DIMENSION))
                    {
                        int accountType = Dimension.GetAccountType(data, dataSource, Dimension.ACCOUNT_TYPE);
                        string companyDefault = ServerUtility.CompanyDefaultGet(axapta);
                        // A default dimension id of 0 is passed in here, so the ledger dimension
                        // is built from the main account alone. The default dimension is combined
                        // with it afterwards, in getLedgerDimensionBudget.
                        long ledgerDimensionId = Dimension.GetLedgerDimensionIdForLedgerJournalTrans(axapta, data, dataSource, 0, Dimension.LEDGER_DIMENSION, accountType, GetLedgerChartofAccountsRecId(axapta, companyDefault), log);
                        // The default dimension for a budget line comes from the same fields that
                        // were grouped under LedgerDimension.
                        long defaultDimensionId = Dimension.GetDefaultDimensionId(axapta, data, dataSource, ledgerDimensionFieldsByLedgerDimensionFieldName[Dimension.LEDGER_DIMENSION], log);
                        AxaptaObject budgetTransactionManager = (AxaptaObject)axapta.CallStaticClassMethod(BUDGET_TRANSACTION_MANAGER, BUDGET_TRANSACTION_MANAGER_CONSTRUCT);
                        // The failure message is formatted in advance with both ids. For example,
                        // ledger 5637144576 and default 0 produce "...ledger dimension 5637144576
                        // and default dimension 0".
                        record.set_Field(ledgerJournalTransAot.Fields[Dimension.LEDGER_DIMENSION].Id, budgetTransactionManager.Call(BUDGET_TRANSACTION_MANAGER_GET_LEDGER_DIMENSION_BUDGET, ledgerDimensionId, defaultDimensionId, string.Format(Dimension.BUDGET_DIMENSION_CREATION_FAILED_MSG, ledgerDimensionId, defaultDimensionId)));
                    }

                    // Does not need to do anything else.
                }
                else if (hasLedgerDimensionAndDefaultDimensionAndAccountType(axapta, dataSource, data))
                {
                    bool comapanyHasBeenSwitched = false;

                    // handles LedgerDimension
                    if (ledgerDimensionFieldsByLedgerDimensionFieldName.ContainsKey(Dimension.LEDGER_DIMENSION))
                    {
                        int accountType = Dimension.GetAccountType(data, dataSource, Dimension.ACCOUNT_TYPE);
                        string companyDefault = ServerUtility.CompanyDefaultGet(axapta);
                        string tempCompanyDefault = string.Empty;

                        // Change the company context if the company default value is different from the value in the field LedgerDimension.Company field.
                        string dimensionCompany = Dimension.GetDimensionCompany(data, dataSource, "Company");

                        // A missing Company column, or an empty value, means the current default
                        // company is used and no switch happens.
                        if (string.IsNullOrEmpty(dimensionCompany))
                        {
                            dimensionCompany = companyDefault;
                        }

                        // The default dimension and the main account lookup both resolve in the
                        // session's default company, so that company is switched to the row's
                        // Company value for the next two calls and then switched back. The
                        // comparison ignores case, so "usmf" and "USMF" do not cause a switch.
                        if (!dimensionCompany.Equals(companyDefault, StringComparison.OrdinalIgnoreCase))
                        {
                            using (var appl = axapta.GetObject("Appl"))
                            {
                                tempCompanyDefault = companyDefault;
                                companyDefault = dimensionCompany;
                                appl.Call("setDefaultCompany", companyDefault);
                                comapanyHasBeenSwitched = true;
                            }
                        }

                        try
                        {
                            // The default dimension is built first because its id is an input to
                            // the ledger dimension combination built on the next line.
                            long defaultDimensionId = Dimension.SetDefaultDimensionForLedgerJournalTrans(axapta, record, data, dataSource, ledgerDimensionFieldsByLedgerDimensionFieldName, defaultDimensionFieldsByDefaultDimensionFieldName, accountType, ledgerJournalTransAot, Dimension.LEDGER_DIMENSION, Dimension.DEFAULT_DIMENSION, log);
                            // The chart of accounts is looked up for dimensionCompany, not
                            // companyDefault. The two are equal here, because companyDefault was
                            // reassigned when the company was switched.
                            record.set_Field(ledgerJournalTransAot.Fields[Dimension.LEDGER_DIMENSION].Id, Dimension.GetLedgerDimensionIdForLedgerJournalTrans(axapta, data, dataSource, defaultDimensionId, Dimension.LEDGER_DIMENSION, accountType, Dimension.GetLedgerChartofAccountsRecId(axapta, dimensionCompany), log));
                        }
                        finally
                        {
                            // The session company must be restored before the
                            // OffsetLedgerDimension block runs. That block reads CompanyDefaultGet
                            // as its baseline, so leaving the switch in place would make it treat
                            // the row's company as the default.
                            if (comapanyHasBeenSwitched)
                            {
                                using (var appl = axapta.GetObject("Appl"))
                                {
                                    companyDefault = tempCompanyDefault;
                                    tempCompanyDefault = string.Empty;
                                    appl.Call("setDefaultCompany", companyDefault);
                                    comapanyHasBeenSwitched = false;
                                }
                            }
                        }
                    }

                    // handles OffsetLedgerDimension
                    // OffsetLedgerDimension fields are optional, but could be there when the table does not have mandatory offset dimension fields. We need to check MainAccount for it and not "other" fields.
                    if (ledgerDimensionFieldsByLedgerDimensionFieldName.ContainsKey(Dimension.OFFSET_LEDGER_DIMENSION))
                    {
                        bool offsetMainAccountIsEmpty = false;

                        // This match is exact and case-sensitive:
                        // "OffsetLedgerDimension_MainAccount".
                        Field offsetMainAccountField = dataSource.OutputFields.Values.Where(field => { return field.Name.Equals(Dimension.OFFSET_LEDGER_DIMENSION + "_MainAccount"); }).FirstOrDefault();
                        if (offsetMainAccountField != null)
                        {
                            offsetMainAccountIsEmpty = string.IsNullOrEmpty(data.GetStringValue(offsetMainAccountField.Key));
                        }

                        // The offset is processed when the main account value is non-empty, or
                        // when there is no offset main account column at all. In the second case
                        // the lookup below logs that the column is required.
                        if (!offsetMainAccountIsEmpty)
                        {
                            int offsetAccountType = Dimension.GetAccountType(data, dataSource, Dimension.OFFSET_ACCOUNT_TYPE);
                            string offsetCompanyDefault = ServerUtility.CompanyDefaultGet(axapta);
                            string tempOffsetCompanyDefault = string.Empty;

                            // change the company context if the company default value is different from the value in the field OffsetLedgerDimension.Company field.
                            string offsetDimensionCompany = Dimension.GetDimensionCompany(data, dataSource, "OffsetCompany");

                            if (string.IsNullOrEmpty(offsetDimensionCompany))
                            {
                                offsetDimensionCompany = offsetCompanyDefault;
                            }

                            if (!offsetDimensionCompany.Equals(offsetCompanyDefault, StringComparison.OrdinalIgnoreCase))
                            {
                                using (var appl = axapta.GetObject("Appl"))
                                {
                                    tempOffsetCompanyDefault = offsetCompanyDefault;
                                    offsetCompanyDefault = offsetDimensionCompany;
                                    appl.Call("setDefaultCompany", offsetCompanyDefault);
                                    comapanyHasBeenSwitched = true;
                                }
                            }

                            try
                            {
                                // This mirrors the LedgerDimension steps, using OffsetAccountType,
                                // OffsetCompany and OffsetDefaultDimension.
                                long offsetDefaultDimensionId = Dimension.SetDefaultDimensionForLedgerJournalTrans(axapta, record, data, dataSource, ledgerDimensionFieldsByLedgerDimensionFieldName, defaultDimensionFieldsByDefaultDimensionFieldName, offsetAccountType, ledgerJournalTransAot, Dimension.OFFSET_LEDGER_DIMENSION, Dimension.OFFSET_DEFAULT_DIMENSION, log);
                                record.set_Field(ledgerJournalTransAot.Fields[Dimension.OFFSET_LEDGER_DIMENSION].Id, Dimension.GetLedgerDimensionIdForLedgerJournalTrans(axapta, data, dataSource, offsetDefaultDimensionId, Dimension.OFFSET_LEDGER_DIMENSION, offsetAccountType, Dimension.GetLedgerChartofAccountsRecId(axapta, offsetDimensionCompany), log));
                            }
                            finally
                            {
                                // comapanyHasBeenSwitched is shared with the LedgerDimension
                                // block. That block always resets it to false after switching
                                // back, so at this point it is true only when the offset block
                                // itself switched company.
                                if (comapanyHasBeenSwitched)
                                {
                                    using (var appl = axapta.GetObject("Appl"))
                                    {
                                        offsetCompanyDefault = tempOffsetCompanyDefault;
                                        tempOffsetCompanyDefault = string.Empty;
                                        appl.Call("setDefaultCompany", offsetCompanyDefault);
                                        comapanyHasBeenSwitched = false;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Default dimensions are written before ledger dimensions, field by field. A
                    // field that fails gets id 0, and the error is logged for the row.
                    foreach (KeyValuePair<string, List<Field>> pair in defaultDimensionFieldsByDefaultDimensionFieldName)
                    {
                        record.set_Field(ledgerJournalTransAot.Fields[pair.Key].Id, Dimension.GetDefaultDimensionId(axapta, data, dataSource, pair.Value, log));
                    }

                    foreach (KeyValuePair<string, List<Field>> pair in ledgerDimensionFieldsByLedgerDimensionFieldName)
                    {
                        // The Key of each dictionary entry must also be a field name on the data
                        // source's table. Otherwise the Fields indexer fails.
                        record.set_Field(ledgerJournalTransAot.Fields[pair.Key].Id, Dimension.GetLedgerDimensionIdForDefaultAccount(axapta, data, dataSource, pair.Key, log));
                    }
                }
            }
        }

        /// <summary>
        /// Query default dimension id.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="data">
        /// The current data.
        /// </param>
        /// <param name="dataSource">
        /// The updatable data source.
        /// </param>
        /// <param name="defaultDimensionFields">
        /// The field of default dimension values.
        /// </param>
        /// <param name="log">
        /// The transactions log.
        /// </param>
        /// <returns>
        /// The default dimension Id.
        /// </returns>
        private static long SetDefaultDimensionForLedgerJournalTrans(Axapta axapta, AxaptaRecord record, IQueryResult data, DataSource dataSource, Dictionary<string, List<Field>> ledgerDimensionsDict, Dictionary<string, List<Field>> defaultDimensionsDict, int accountType, Aot ledgerJournalTrans, string ledgerDimensionFieldName, string defaultDimensionFieldName, TransactionLog log)
        {
            long defaultDimensionId = 0;
            List<Field> defaultDimensionFields = null;

            // When OffsetAccountType is Ledger, the LedgerDimension would be considered to be the default dimension fields.
            if (accountType == 0)
            {
                // The indexer throws if the ledger dimension name is missing. Callers only reach
                // this point after checking ContainsKey.
                defaultDimensionFields = ledgerDimensionsDict[ledgerDimensionFieldName];
            }
            else if (defaultDimensionsDict.ContainsKey(defaultDimensionFieldName))
            {
                defaultDimensionFields = defaultDimensionsDict[defaultDimensionFieldName];
            }

            // Neither list was found when a non-ledger type has no matching default dimension
            // entry. The method then returns 0 and writes nothing.
            if (defaultDimensionFields != null)
            {
                defaultDimensionId = Dimension.GetDefaultDimensionId(axapta, data, dataSource, defaultDimensionFields, log);
                // Only non-ledger account types store the default dimension on the record. Ledger
                // types fold it into the ledger dimension instead.
                if (accountType != 0)
                {
                    record.set_Field(ledgerJournalTrans.Fields[defaultDimensionFieldName].Id, defaultDimensionId);
                }
            }

            return defaultDimensionId;
        }

        /// <summary>
        /// Query default dimension id.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="data">
        /// The current data.
        /// </param>
        /// <param name="dataSource">
        /// The updatable data source.
        /// </param>
        /// <param name="defaultDimensionFields">
        /// The field of default dimension values.
        /// </param>
        /// <param name="log">
        /// The transactions log.
        /// </param>
        /// <returns>
        /// The default dimension Id.
        /// </returns>
        private static long GetDefaultDimensionId(Axapta axapta, IQueryResult data, DataSource dataSource, List<Field> defaultDimensionFields, TransactionLog log)
        {
            long defaultDimensionId = 0;

            // Default dimension is truly valid starting from AX2012.
            if (CyriRen.Atlas40.AtlasCommon.AtlasCommon.DataPlatformAx2012(AtlasServerService.Version()))
            {
                // The data source type decides whether the field metadata is read from the table
                // or the view.
                Aot aotElement = dataSource.DataSourceType.ToString().Equals(DataSourceType.Table.ToString()) ? AotFactory.AotTable(axapta, dataSource.Name, false) : AotFactory.AotView(axapta, dataSource.Name, false);
                if (aotElement != null)
                {
                    using (AxaptaObject dimensionStorage = axapta.CreateAxaptaObject(DIMENSION_ATTRIBUTE_VALUE_SET_STORAGE_CLASS))
                    {
                        bool hasError = false;
                        foreach (Field field in defaultDimensionFields)
                        {
                            // The MainAccount field that is part of the offset dimension is meant for account type and DefaultDimension is not used at all.
                            if (!field.Name.EndsWith(Dimension.MAIN_ACCOUNT_PATTERN))
                            {
                                string value = data.GetStringValue(field.Key);
                                // An empty value is left out of the set instead of being treated
                                // as an error.
                                if (!string.IsNullOrEmpty(value))
                                {
                                    // Each field's AOT metadata must carry a
                                    // DimensionAttributeRecId that parses as a long. If it does
                                    // not, long.Parse throws.
                                    using (AxaptaRecord dimensionAttributeRecord = (AxaptaRecord)axapta.CallStaticRecordMethod(DIMENSION_ATTRIBUTE_TABLE, FIND_METHOD, long.Parse(aotElement.Fields[field.Name].Attributes["DimensionAttributeRecId"])))
                                    {
                                        using (AxaptaRecord dimensionAttributeValueRecord = (AxaptaRecord)axapta.CallStaticRecordMethod(Dimension.DIMENSION_ATTRIBUTE_VALUE_TABLE, FIND_BY_DIMENSION_ATTRIBUTE_AND_VALUE_METHOD, dimensionAttributeRecord, value, false, true))
                                        {
                                            // A RecId of 0 means the value does not exist for that
                                            // attribute. The error is logged, but the remaining
                                            // fields are still checked, so every bad value in the
                                            // row is reported.
                                            if (long.Parse(dimensionAttributeValueRecord.get_Field("RecId").ToString()) == 0)
                                            {
                                                log.AddErrorMessage(data.Index, string.Format("{0} does not exist for {1}", value, field.Name));
                                                hasError = true;
                                            }
                                            else
                                            {
                                                dimensionStorage.Call(Dimension.ADD_ITEM_METHOD, dimensionAttributeValueRecord);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Any unknown value causes the whole set to be discarded, and the method
                        // returns 0 instead of saving a partial set.
                        if (!hasError)
                        {
                            defaultDimensionId = long.Parse(dimensionStorage.Call(SAVE_METHOD).ToString());
                        }
                    }
                }
            }

            return defaultDimensionId;
        }

        /// <summary>
        /// Query ledger dimension valid for Ledger Journal Trans.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="data">
        /// The current query result.
        /// </param>
        /// <param name="dataSource">
        /// The updatable data source.
        /// </param>
        /// <param name="defaultDimensionId">
        /// The default dimension ID.
        /// </param>
        /// <param name="ledgerDimensionFieldName">
        /// The ledger dimension field name.
        /// </param>
        /// <param name="accountType">
        /// The account type.
        /// </param>
        /// <param name="ledgerChartOfAccountsRecid">
        /// The chart of account table Recid for ledger accounts.
        /// </param>
        /// <param name="log">
        /// The transactions log.
        /// </param>
        /// <returns>
        /// The ledger dimension Id.
        /// </returns>
        private static long GetLedgerDimensionIdForLedgerJournalTrans(Axapta axapta, IQueryResult data, DataSource dataSource, long defaultDimensionId, string ledgerDimensionFieldName, int accountType, long ledgerChartOfAccountsRecid, TransactionLog log)
        {
            long ledgerDimensionId = 0;

            Field mainAccountNumberField = dataSource.OutputFields.Values.Where(field => { return field.Name.Equals(ledgerDimensionFieldName + Dimension.MAIN_ACCOUNT_PATTERN); }).FirstOrDefault();
            // Without the "<field>_MainAccount" output column, the row is logged as an error and 0
            // is returned.
            if (mainAccountNumberField == null)
            {
                log.AddErrorMessage(data.Index, string.Format("Main Account field is required to upload {0}.", ledgerDimensionFieldName));
            }
            else
            {
                switch (accountType)
                {
                    // The Ledger type is resolved through the main account and the account
                    // structure. Every other type is resolved as a dynamic account, from the raw
                    // number and type.
                    case 0: // Ledger
                        ledgerDimensionId = Dimension.GetLedgerDimensionIdForLedger(axapta, data, data.GetStringValue(mainAccountNumberField.Key), defaultDimensionId, ledgerChartOfAccountsRecid, log);
                        break;
                    default:
                        ledgerDimensionId = Dimension.GetLedgerDimensionIdForDynamicAccount(axapta, data.GetStringValue(mainAccountNumberField.Key), accountType);
                        break;
                }
            }

            return ledgerDimensionId;
        }

        /// <summary>
        /// Query account type.
        /// </summary>
        /// <param name="data">
        /// The current data to query account type from.
        /// </param>
        /// <param name="dataSource">
        /// The updatable data source.
        /// </param>
        /// <param name="accountTypeFieldName">
        /// The account type field name.
        /// </param>
        /// <returns>
        /// The Account Type.
        /// </returns>
        private static int GetAccountType(IQueryResult data, DataSource dataSource, string accountTypeFieldName)
        {
            Field accountTypeField = dataSource.OutputFields.Values.Where(field => { return field.Name.Equals(accountTypeFieldName); }).FirstOrDefault();
            int accountType = 0; // Ledger
            if (accountTypeField != null)
            {
                // The stored value is parsed as an int, so a null value from the row throws here.
                accountType = int.Parse(data.GetValue(accountTypeField.Key).ToString());
            }

            return accountType;
        }

        /// <summary>
        /// Query the company from LedgerDimension.
        /// </summary>
        /// <param name="data">
        /// The current data to query company from.
        /// </param>
        /// <param name="dataSource">
        /// The updatable data source.
        /// </param>
        /// <param name="companyFieldName">
        /// The Company field name.
        /// </param>
        /// <returns>
        /// The company.
        /// </returns>
        private static string GetDimensionCompany(IQueryResult data, DataSource dataSource, string companyFieldName)
        {
            Field companyField = dataSource.OutputFields.Values.Where(field => { return field.Name.Equals(companyFieldName); }).FirstOrDefault();
            string company = string.Empty;
            if (companyField != null)
            {
                // The value must not be null, because ToString is called on it directly.
                company = data.GetValue(companyField.Key).ToString();
            }

            return company;
        }

        /// <summary>
        /// The dictionary of companies and their corresponding LedgerChartOfAccounts table's RecIds.
        /// </summary>
        private static Dictionary<string, long> _companyLedgerChartOfAccounts;

        /// <summary>
        /// Query the RecId of ledger chart of accounts.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="dataareaId">
        /// The company that the ledger dimensions are being imported into.
        /// </param>
        /// <returns>
        /// The RecId of the ledger chart of accounts.
        /// </returns>
        private static long GetLedgerChartofAccountsRecId(Axapta axapta, string dataareaId)
        {
            long ledgerChartOfAccountsRecId = 0;
            if (_companyLedgerChartOfAccounts == null)
            {
                _companyLedgerChartOfAccounts = new Dictionary<string, long>();
            }

            // The lazy creation above is not locked, so two threads can each create a dictionary
            // and one of them is lost. Only the lookup and insertion below are serialized.
            lock (_companyLedgerChartOfAccounts)
            {
                // Results are cached per company for the lifetime of the process. The cache is
                // never cleared, so a chart-of-accounts change made while the service is running
                // is not seen.
                if (!_companyLedgerChartOfAccounts.TryGetValue(dataareaId, out ledgerChartOfAccountsRecId))
                {
                    using (var appl = axapta.GetObject("Appl"))
                    {
                        string companyDefault = ServerUtility.CompanyDefaultGet(axapta);
                        // The "current" chart of accounts depends on the session's default
                        // company, so the company is switched just for the lookup and then
                        // restored. The string comparison here is case-sensitive, unlike the one
                        // in UpdateDimensions.
                        if (companyDefault != dataareaId)
                        {
                            appl.Call("setDefaultCompany", dataareaId);
                        }

                        try
                        {
                        ledgerChartOfAccountsRecId = long.Parse(axapta.CallStaticRecordMethod(Dimension.LEDGER_CHART_OF_ACCOUNTS_TABLE, Dimension.CURRENT_METHOD).ToString());
                        // Only a non-zero RecId is cached. A company with no chart of accounts is
                        // queried again on every call instead of being remembered as 0.
                        if (ledgerChartOfAccountsRecId != 0)
                        {
                            _companyLedgerChartOfAccounts.Add(dataareaId, ledgerChartOfAccountsRecId);
                        }

                        }
                        finally
                        {
                            if (companyDefault != dataareaId)
                            {
                                appl.Call("setDefaultCompany", companyDefault);
                            }
                        }
                    }
                }
            }

            return ledgerChartOfAccountsRecId;
        }

        /// <summary>
        /// Query ledger dimension id by ledger account.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="data">
        /// The current data to query ledger dimension from.
        /// </param>
        /// <param name="mainAccountNum">
        /// The Main Account Number.
        /// </param>
        /// <param name="defaultDimensionId">
        /// The default dimension id.
        /// </param>
        /// <param name="log">
        /// The transactions log.
        /// </param>
        /// <param name="ledgerChartOfAccountsRecid">
        /// The current company's record ID to chart of accounts.
        /// </param>
        /// <returns>
        /// The ledger dimension id.
        /// </returns>
        private static long GetLedgerDimensionIdForLedger(Axapta axapta, IQueryResult data, string mainAccountNum, long defaultDimensionId, long ledgerChartOfAccountsRecid, TransactionLog log)
        {
            long ledgerDimensionId = 0;

            long mainAccountId = GetMainAccountId(axapta, data, mainAccountNum, ledgerChartOfAccountsRecid, log);
            // A main account of 0 has already been logged by GetMainAccountId, so nothing more is
            // logged here.
            if (mainAccountId != 0)
            {
                long accountStructureId = long.Parse(axapta.CallStaticRecordMethod(DIMENSION_HIERARCHY_TABLE, GET_ACCOUNT_STRUCTURE_METHOD, mainAccountId).ToString());
                // A main account that is not attached to any account structure cannot become a
                // ledger dimension. The row is logged and 0 is returned.
                if (accountStructureId == 0)
                {
                    log.AddErrorMessage(data.Index, string.Format("Cannot find Account Structure for Main Account {0}", mainAccountNum));
                }
                else
                {
                    ledgerDimensionId = long.Parse(axapta.CallStaticClassMethod(Dimension.DIMENSION_DEFAULTING_ENGINE_CLASS, Dimension.GET_LEDGER_DIMENSIONS_FROM_ACCOUNT_AND_DIM_METHOD, mainAccountId, accountStructureId, defaultDimensionId).ToString());
                }
            }

            return ledgerDimensionId;
        }

        /// <summary>
        /// Query ledger dimension id for default account.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="data">
        /// The current query result.
        /// </param>
        /// <param name="ledgerDimensionFieldName">
        /// The ledger dimension field name.
        /// </param>
        /// <param name="dataSource">
        /// The updatable data source.
        /// </param>
        /// <param name="log">
        /// The transactions log.
        /// </param>
        /// <returns>
        /// The ledger dimension Id.
        /// </returns>
        private static long GetLedgerDimensionIdForDefaultAccount(Axapta axapta, IQueryResult data, DataSource dataSource, string ledgerDimensionFieldName, TransactionLog log)
        {
            long ledgerDimensionId = 0;
            Field mainAccountNumberField = dataSource.OutputFields.Values.Where(field => { return field.Name.Equals(ledgerDimensionFieldName + Dimension.MAIN_ACCOUNT_PATTERN); }).FirstOrDefault();
            if (mainAccountNumberField == null)
            {
                log.AddErrorMessage(data.Index, string.Format("Main Account field is required to upload {0}.", ledgerDimensionFieldName));
            }
            else
            {
                // Passing 0 as the chart of accounts makes GetMainAccountId use the shorter
                // findByMainAccountId overload.
                long mainAccountId = GetMainAccountId(axapta, data, data.GetStringValue(mainAccountNumberField.Key), 0, log);
                if (mainAccountId != 0)
                {
                    ledgerDimensionId = long.Parse(axapta.CallStaticClassMethod(Dimension.DIMENSION_STORAGE_CLASS, Dimension.GET_DEFAULT_ACCOUNT_METHOD, mainAccountId).ToString());
                }
            }

            return ledgerDimensionId;
        }

        /// <summary>
        /// Query ledger dimension id for dynamic account.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="accountNum">
        /// The Main Account Number.
        /// </param>
        /// <param name="accountType">
        /// Account type.
        /// </param>
        /// <returns>
        /// The ledger dimension id.
        /// </returns>
        private static long GetLedgerDimensionIdForDynamicAccount(Axapta axapta, string accountNum, int accountType)
        {
            return long.Parse(axapta.CallStaticClassMethod(Dimension.DIMENSION_STORAGE_CLASS, Dimension.GET_DYNAMIC_ACCOUNT_METHOD, accountNum, accountType).ToString());
        }

        /// <summary>
        /// Query main account id.
        /// </summary>
        /// <param name="axapta">
        /// The Axapta client instance.
        /// </param>
        /// <param name="data">
        /// The current data to query the main account ID from.
        /// </param>
        /// <param name="mainAccountNum">
        /// The main account number.
        /// </param>
        /// <param name="ledgerChartOfAccountsRecid">
        /// The current company's record ID to chart of accounts.
        /// </param>
        /// <param name="log">
        /// The transactions log.
        /// </param>
        /// <returns>
        /// The main account ID.
        /// </returns>
        private static long GetMainAccountId(Axapta axapta, IQueryResult data, string mainAccountNum, long ledgerChartOfAccountsRecid, TransactionLog log)
        {
            // A chart-of-accounts RecId of 0 selects the overload without a chart of accounts. A
            // non-zero value scopes the lookup to that chart.
            using (AxaptaRecord mainAccountRecord = ledgerChartOfAccountsRecid == 0 ? (AxaptaRecord)axapta.CallStaticRecordMethod(Dimension.MAIN_ACCOUNT_TABLE, Dimension.FIND_BY_MAIN_ACCOUNT_ID, mainAccountNum) : (AxaptaRecord)axapta.CallStaticRecordMethod(Dimension.MAIN_ACCOUNT_TABLE, Dimension.FIND_BY_MAIN_ACCOUNT_ID, mainAccountNum, false, ledgerChartOfAccountsRecid))
            {
                long mainAccountId = long.Parse(mainAccountRecord.get_Field("RecId").ToString());
                // A RecId of 0 means no matching account was found. The error is logged for the
                // row, and the 0 is still returned to the caller.
                if (mainAccountId == 0)
                {
                    log.AddErrorMessage(data.Index, string.Format("{0} {1} does not exist", Dimension.MAIN_ACCOUNT_TABLE, mainAccountNum));
                }

                return mainAccountId;
            }
        }
        #endregion
    }
}
