/*
 * Declares one server-side query: its data sources held both as a list and as a dictionary by key,
 * its query type, its attributes keyed by AtlasQueryAttributeName, its company and connection, and
 * its record limit. Methods add, look up, rename and remove data sources, clear output and range
 * fields, and map between field aliases and full keys.
 */
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Common.PCL.Query
{
    public interface IServerQuery
    {
        Dictionary<AtlasQueryAttributeName, string> Attributes
        {
            get;
            set;
        }
        List<DataSource> DataSourcesList
        {
            get;
            set;
        }
        /// <summary>
        /// DataSourcesDict has no setter, unlike DataSourcesList; changes go through AddDataSource,
        /// ClearDataSources, RemoveDataSources and RenameDataSource.
        /// </summary>
        Dictionary<string, DataSource> DataSourcesDict
        {
            get;
        }
        UInt32? RecordLimit
        {
            get;set;
        }

        void AddDataSource(DataSource dataSource);
        int DataSourcesCount
        {
            get;
        }
        bool ContainsDataSource(string dataSourceKey);
        DataSource GetDataSource(string dataSourceKey);
        DataSource GetDataSourceShortKey(string dataSourceShortKey);


        void ClearDataSources();

        DataSource PrimaryDataSource
        {
            get;
        }
        QueryType QueryType
        {
            get;
            set;
        }

        bool HasAggregation();

        void UpdateDataSourceJoinMode();

        /// <summary>
        /// Takes the platform as an argument, so the same query can answer differently for each
        /// platform.
        /// </summary>
        bool IsCrossCompany(DataPlatform dataPlatform);

        /// <summary>
        /// Removes all the data sources in the list
        /// </summary>
        /// <param name="dataSourceToRemove"></param>
        void RemoveDataSources(List<string> dataSourceToRemove);

        List<FieldString> GetRangeFields();

        void ClearAllOutputFields();

        void ClearAllRangeFields();

        string DataAreaId
        {
            get;
            set;
        }

        IDataConnection DataConnection
        {
            get;
            set;
        }

        /// <summary>
        /// These three methods convert between a field's alias, its full key and its Field object.
        /// </summary>
        string GetFullFieldKey(string field);

        Field GetFieldByAlias(string fieldAlias);

        string GetAliasFieldKey(Field field);
        List<FieldOutputField> Fields { get;}
        FieldOutputField GetField(string fieldKey);

        void RenameDataSource(string oldName, string newName);
    }
}
