/*
 * Holds the bookkeeping for building one AX query: the data sources added so far, an occurrence
 * index per data source name, a map from field key to that index, and the AX query build data
 * source objects keyed by data source key. Dispose releases the stored AX objects, so an instance
 * owns them after AddQueryBuildDataSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.Query;
using Microsoft.Dynamics.BusinessConnectorNet;

namespace CyriRen.Atlas6.ServerServiceLibrary.AX
{
    public class QueryBuilderState:IDisposable
    {
        private readonly List<DataSource> _dataSources = new List<DataSource>();
        private readonly Dictionary<string, AxaptaObject> _axaptQbdsObject = new Dictionary<string, AxaptaObject>();
        private readonly Dictionary<string, int> _fieldTableIndex = new Dictionary<string, int>();

        public Dictionary<string, int> FieldTableIndex
        {
            get
            {
                return _fieldTableIndex;
            }
        }

        public void AddFieldTableIndex(Field field,DataSource dataSource)
        {
            // A data source is registered on first use, so its Index is set before it is read on
            // the next line.
            if (!_dataSources.Contains(dataSource))
            {
                AddDataSource(dataSource);
            }
            // A later call for the same field key overwrites the earlier index.
            _fieldTableIndex[field.Key] = dataSource.Index;
        }

        public void AddDataSource(DataSource dataSource)
        {
            _dataSources.Add(dataSource);
            // Index counts the entries with the same name, including the one just added: the first
            // "CustTable" gets 1, a second "CustTable" gets 2.
            dataSource.Index = _dataSources.Count(ds => ds.Name.Equals(dataSource.Name));
        }

        public void AddQueryBuildDataSource(DataSource dataSource, AxaptaObject qbds)
        {
            // Dictionary.Add throws ArgumentException if the same data source key is added twice.
            _axaptQbdsObject.Add(dataSource.Key,qbds);
        }

        public AxaptaObject getQbds(string datasourceKey)
        {
            // The lookup ignores case; with no match, FirstOrDefault yields a default pair whose
            // Value is null, so callers get null rather than an exception.
            return _axaptQbdsObject.Where(
                r => string.Equals(r.Key, datasourceKey, StringComparison.InvariantCultureIgnoreCase))
                       .FirstOrDefault()
                       .Value;
        }

        public void Dispose()
        {

            // Entries are copied to a list before iterating, and null values are skipped.
            foreach (AxaptaObject axaptqbds in _axaptQbdsObject.Select(r => r.Value).ToList())
            {
                if (axaptqbds != null)
                    axaptqbds.Dispose();
            }
        }
    }
}
