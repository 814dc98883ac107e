using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    [DataContract(Namespace = "http://www.cyriren.com.au/Atlas6", IsReference = true), KnownType(typeof(DataConnection))]
    public class ServerQuery : IServerQuery
    {
        [DataMember]
        private QueryType _queryType;
        [DataMember]
        private DataSource _primaryDataSource;
        [DataMember]
        private IDataConnection _dataConnection = new DataConnection();
        [DataMember]
        private Dictionary<String, DataSource> _dataSources = new Dictionary<String, DataSource>();
        /// <summary>
        /// Maps the key with its first '~' segment removed to the full key; the first data source
        /// added keeps a short key that repeats.
        /// </summary>
        [DataMember]
        private Dictionary<String, Object> _dsShortKey = new Dictionary<String, Object>();
        /// <summary>
        /// Counts data sources per table name so each one gets a 1-based Index; for example a
        /// second SalesTable source gets Index 2.
        /// </summary>
        [DataMember]
        private readonly Dictionary<String, int> _dataSourceOccurence = new Dictionary<String, int>();
        [DataMember]
        private string _dataSourcekey0 = String.Empty;
        [DataMember]
        private DataSource _journalHeaderDataSource;
        [DataMember]
        private List<Column> _journalHeaderColumns = new List<Column>();

        public ServerQuery()
        {
            Attributes = new Dictionary<AtlasQueryAttributeName, String>();
        }

        #region Implementing IServerQuery
        #region Optional or customized settings

        /// <summary>
        /// This is workaround how to pass record limit to query. It should be set explicitly.
        /// </summary>
        [DataMember]
        public Dictionary<AtlasQueryAttributeName, String> Attributes { get; set; }

        #endregion
        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        [IgnoreDataMember]
        public List<DataSource> DataSourcesList
        {
            get {
                // Returns a copy, so adding to the list does not reach the query; the setter adds
                // each source through AddDataSource.
                return new List<DataSource>(_dataSources.Values);
            }
            set {
                foreach (DataSource source in value)
                {
                    AddDataSource(source);
                }
            }
        }

        /// <summary>
        /// Gets the data sources by key.
        /// </summary>
        /// <value>The data sources by key.</value>
        public Dictionary<string, DataSource> DataSourcesDict
        {
            get {
                return _dataSources;
            }
        }

        public uint? RecordLimit
        {
            get
            {
                String limit;
                uint value;
                uint? result = null;
                // A missing or non-numeric value, or a negative one, gives null rather than
                // throwing.
                if (Attributes.TryGetValue(AtlasQueryAttributeName.RecordLimit, out limit) && uint.TryParse(limit, out value))
                {
                    result = value;
                }
                return result;
            }
            set
            {
                if (value.HasValue)
                {
                    Attributes[AtlasQueryAttributeName.RecordLimit] = value.ToString();
                }
                else
                {
                    Attributes.Remove(AtlasQueryAttributeName.RecordLimit);
                }
            }
        }

        /// <summary>
        /// Adds the data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public void AddDataSource(DataSource dataSource)
        {
            String key = dataSource.Key;
            // Dictionary.Add throws on a duplicate key, before any index or short key has been
            // recorded.
            _dataSources.Add(key, dataSource);

            //handle data source index
            String[] tmp = key.Split('~');
            // The last '~' segment must contain a '.'; the text after the first dot is the table
            // name, and without a dot the [1] lookup throws.
            String sourceName = tmp[tmp.Length - 1].Split('.')[1];
            if (_dataSourceOccurence.ContainsKey(sourceName))
            {
                _dataSourceOccurence[sourceName]++;
                dataSource.Index = _dataSourceOccurence[sourceName];
            }
            else
            {
                _dataSourceOccurence.Add(sourceName, 1);
                dataSource.Index = 1;
            }

            //add datasource to dsShortKey
            int dashIndex = key.IndexOf('~');
            String shortSourceKey = dashIndex.Equals(-1) ? key : key.Substring(key.IndexOf('~') + 1);

            if (!_dsShortKey.ContainsKey(shortSourceKey))
            {
                _dsShortKey.Add(shortSourceKey, key);
            }
        }

        /// <summary>
        /// Gets _dataSource count.
        /// </summary>
        /// <value>The _dataSource count.</value>
        public int DataSourcesCount
        {
            get
            {
                return this._dataSources.Count;
            }
        }

        /// <summary>
        /// check whether contains dataSource.
        /// </summary>
        /// <param name="dataSourceKey">The data source key.</param>
        /// <returns>true if contains false otherwise.</returns>
        public Boolean ContainsDataSource(String dataSourceKey)
        {
            return _dataSources.ContainsKey(dataSourceKey);
        }

        /// <summary>
        /// get the dataSource with the given key.
        /// </summary>
        /// <param name="dataSourceKey">The data source key.</param>
        /// <returns>The datasource with the given key.</returns>
        public DataSource GetDataSource(String dataSourceKey)
        {
            DataSource value = null;

            if (this._dataSources.ContainsKey(dataSourceKey))
            {
                value = _dataSources[dataSourceKey];
            }

            return value;
        }

        /// <summary>
        /// gets the datasource within this server query based on the given shorthandkey of the datasource. 
        /// </summary>
        /// <param name="dataSourceShortKey">The data source short hand key.</param>
        /// <returns></returns>
        public DataSource GetDataSourceShortKey(String dataSourceShortKey)
        {
            DataSource value = null;
            if (this._dsShortKey.ContainsKey(dataSourceShortKey))
            {
                value = _dataSources[_dsShortKey[dataSourceShortKey].ToString()];
            }

            return value;
        }

        /// <summary>
        /// clear the dataSources of this server query.
        /// </summary>
        public void ClearDataSources()
        {
            this._primaryDataSource = null;
            // The occurrence counters are not reset here, so sources added afterwards keep
            // counting from the earlier totals.
            this._dataSources = new Dictionary<String, DataSource>();
            this._dsShortKey = new Dictionary<String, Object>();
        }

        /// <summary>
        /// Gets the primary data source
        /// </summary>
        /// <value>The primary data source</value>
        public DataSource PrimaryDataSource
        {
            get
            {
                // The primary source is cached on first access as the first entry in the
                // dictionary's enumeration order.
                if (this._primaryDataSource == null)
                {
                    if (this._dataSources.Count != 0)
                    {
                        foreach (DataSource _dataSource in this._dataSources.Values)
                        {
                            this._primaryDataSource = _dataSource;
                            break;
                        }
                    }
                }
                return this._primaryDataSource;
            }
        }

        public QueryType QueryType
        {
            get
            {
                return this._queryType;
            }
            set
            {
                this._queryType = value;
            }
        }

        public Boolean HasAggregation()
        {
            return this.PrimaryDataSource.HasAggregation();
        }

		#region Server Query
		public void UpdateDataSourceJoinMode()
		{
            foreach (DataSource dataSource in this.PrimaryDataSource.ChildDataSources.Values)
			{
				UpdateDataSourceJoinMode(dataSource);
			}
		}
		private static Boolean UpdateDataSourceJoinMode(DataSource dataSource)
		{
		    // Children are processed first; the non-short-circuit | makes every child update its
		    // join mode even once one returns true.
		    Boolean result = dataSource.ChildDataSources.Values.Aggregate(false,
		        (current, ds) => current | UpdateDataSourceJoinMode(ds));
			// A source that has range fields, or any descendant that does, becomes an inner join;
			// otherwise it is an outer join.
			if (result || dataSource.RangeFields.Count > 0)
			{
				dataSource.JoinMode = DataSourceJoinMode.InnerJoin;
                result = true;
			}
			else
			{
				dataSource.JoinMode = DataSourceJoinMode.OuterJoin;
			}
			return result;
		}

		public Boolean IsCrossCompany(DataPlatform dataPlatform)
		{
            // Never cross-company on Ax4; elsewhere on by default, unless the attribute is present
            // and parses to false. A non-boolean value makes Boolean.Parse throw.
            return !dataPlatform.Equals(DataPlatform.Ax4) && (!Attributes.ContainsKey(AtlasQueryAttributeName.CrossCompany) || Boolean.Parse(Attributes[AtlasQueryAttributeName.CrossCompany]));
		}

		public void RemoveDataSources(List<String> dataSourceToRemove)
		{
			foreach (String s in dataSourceToRemove)
			{
				// Short keys are rebuilt and a removed cached primary source is dropped afterwards.
				_dataSources.Remove(s);
			}
			if (_primaryDataSource != null && !_dataSources.ContainsValue(_primaryDataSource))
			{
				_primaryDataSource = null;
			}
			RebuildShortKeys();
		}

		private void RebuildShortKeys()
		{
			_dsShortKey.Clear();
			foreach (String key in _dataSources.Keys)
			{
				int dashIndex = key.IndexOf('~');
				String shortSourceKey = dashIndex.Equals(-1) ? key : key.Substring(dashIndex + 1);
				if (!_dsShortKey.ContainsKey(shortSourceKey))
				{
					_dsShortKey.Add(shortSourceKey, key);
				}
			}
		}

		public List<FieldString> GetRangeFields()
		{
			return (from ds in _dataSources.Values
				   from FieldString field in ds.RangeFields.Values
				   select field).ToList();
		}

		public void ClearAllOutputFields()
		{
            foreach(KeyValuePair<String, DataSource> dataSource in _dataSources)
			{
				dataSource.Value.OutputFields.Clear();
			}
		}

		public void ClearAllRangeFields()
		{
            foreach (KeyValuePair<String, DataSource> dataSource in _dataSources)
			{
			   dataSource.Value.RangeFields.Clear();
			}
		}
		#endregion


		/// <summary>
        /// Gets or sets the data area id.
        /// </summary>
        /// <value>The data area id.</value>
        public String DataAreaId 
        {
            get
            {
                return CompanyOperations.GetDataAreaId(this);
            }
            set
            {
                CompanyOperations.SetDataAreaId(this, value);
            }
        }
        
        /// <summary>
        /// Gets or sets the datasource of the target database for this query.
        /// </summary>
        /// <value>The datasource of the target database for this query.</value>
        public IDataConnection DataConnection
        {
            get
            {
               return _dataConnection;
            }
            set
            {
                _dataConnection = value;
            }
        }

        /// <summary>
        /// Takes a string field reference and generated the encoded fieldkey name
        /// that is used internally by datasource, query, etc
        /// For example:
        ///
        /// A field specifiction of "Datasource2.SalesID" would return:
        /// <code>
        /// &lt;value&gt;SalesTable~CustInvoice~SalTable.SalesId&lt;/value&gt;
        /// </code>
        /// If Datasource2 is "SalesTable~CustInvoiceJour~CustTable".
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        public String GetFullFieldKey(String field)
        {
            Dictionary<String, DataSource> aliasMap = new Dictionary<String, DataSource>();

            // Aliases are given in DataSourcesList order with the primary source left out, so this
            // must match the order used by GetAliasFieldKey for the two to agree.
            foreach (var datasource in this.DataSourcesList)
            {
                if (datasource == this.PrimaryDataSource)
                {
                    aliasMap[String.Empty] = datasource;
                }
                else
                {
                    aliasMap[Constants.GetNewDataSourceAlias(aliasMap)] = datasource;
                }
            }

            // Regex accepts "Alias2.FieldKey", "Alias1.FieldKey",  and "FieldKey".
            // Alias? is optional, ? is extension name. e.g.
            // If Datasource1 is the primary datasource, "FieldKey", means "Datasource1.FieldKey" will be resolved as "SalesTable.SalesID"
            // If Datasource2 is "SalesTable.CustInvJour", "Datasource2.SalTable.FieldKey" will be resolved as "salestable.custinvoicejour.salestable.salesid"
            string pattern = string.Format("^(?:(?<Alias>{0}\\d+)\\.)?", Constants.DATASOURCE_ALIAS_PREFIX) + string.Format("{0}$", Constants.GetEncodedNamePatternMatchFormat("FieldKey"));
            var match = new Regex(pattern).Match(field);
            if (match.Success)
            {
                var alias = match.Groups["Alias"];
                bool isNullOrEmpty = !alias.Success;
                string fieldKey = Constants.DecodeName(match.Groups["FieldKey"].Value);
                DataSource dataSource;
                if (isNullOrEmpty)
                {
                    dataSource = this.PrimaryDataSource;
                }
                else
                {
                    if (!aliasMap.ContainsKey(alias.Value))
                    {
                        throw new KeyNotFoundException(string.Format("Alias '{0}' not found. Available aliases: '{1}'", alias.Value, string.Join(", ", aliasMap.Select(entry => entry.Key))));
                    }
                    dataSource = aliasMap[alias.Value];
                }

                return Field.CreateFieldKey(fieldKey, dataSource);              
            }
            return field;
        }

        public Field GetFieldByAlias(String fieldAlias)
        {
            String fieldKey = this.GetFullFieldKey(fieldAlias);
            FieldOutputField result;

            // ToDictionary throws if two output fields share a key; an unknown key returns null.
            DataSourcesList
                .SelectMany(ds => ds.OutputFields.Values)
                .ToDictionary((FieldOutputField f) => f.Key)
                .TryGetValue(fieldKey, out result);
            return result;

        }

        /// <summary>
        /// Gets the alias field key.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        public String GetAliasFieldKey(Field field)
        {
            Dictionary<String, String> aliasMap = new Dictionary<String, String>();

            foreach (var datasource in this.DataSourcesList)
            {
                if (datasource == this.PrimaryDataSource)
                {
                    aliasMap[datasource.Key] = String.Empty;
                }
                else
                {
                    aliasMap[datasource.Key] = Constants.GetNewDataSourceAlias(aliasMap);
                }
            }

            if (aliasMap.ContainsKey(field.DataSourceKey))
            {
                var alias = aliasMap[field.DataSourceKey];

                return !String.IsNullOrEmpty(alias)
                    ? string.Format("{0}.{1}", alias, Constants.EncodeName(field.Name))
                    : Constants.EncodeName(field.Name);
            }
            throw new KeyNotFoundException(string.Format("Data source key '{0}' not found. Available keys: '{1}'", field.DataSourceKey, string.Join(", ", aliasMap.Select(entry => entry.Key))));
        }


		public List<FieldOutputField> Fields
		{
			get
			{
				return DataSourcesList
					.SelectMany(ds => ds.OutputFields.Values).ToList();
			}
		}

		public FieldOutputField GetField(string fieldKey)
		{
			return Enumerable.FirstOrDefault(this.Fields, field => field.Key == fieldKey);
		}

        public void RenameDataSource(String oldName, String newName)
        {
            var dataSources = this._dataSources.Values.ToList();
            // Keys change with the rename, so the dictionary and short keys are rebuilt; occurrence
            // counts are not updated.
            this._dataSources.Clear();
            foreach (var ds in dataSources)
            {                
                ds.Rename(oldName, newName);
                this._dataSources.Add(ds.Key, ds);
            }
            RebuildShortKeys();
        }

        #endregion

    }
}
