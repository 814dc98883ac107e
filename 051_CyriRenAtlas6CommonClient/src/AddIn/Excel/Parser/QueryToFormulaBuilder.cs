using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

#if !WINDOWS_PHONE
using System.Text.RegularExpressions;
#endif

namespace CyriRen.Atlas6.CommonClient.AddIn.Excel.Parser
{
    /// <summary>
    /// Translates query to Atlas formula.
    /// </summary>
    public class QueryToFormulaBuilder
    {
        private static readonly Dictionary<DataSourceType, char> DsTypeToCodeLookup = new Dictionary<DataSourceType, char>
                                                                                        {
                                                                                            { DataSourceType.Table, 'T' },
                                                                                            { DataSourceType.View, 'V' },
                                                                                            { DataSourceType.TableValuedFunction, 'C' }
                                                                                        };

        private static readonly Dictionary<SortOrder, string> SortLookup = new Dictionary<SortOrder, string>
                                                                               {
                                                                                   { SortOrder.Asc, "asc" },
                                                                                   { SortOrder.Desc, "desc" }
                                                                               };
        private static readonly Dictionary<Tuple<DataSourceJoinMode, DataSourceFetchMode>, string> JoinFetchLookup =
            new Dictionary<Tuple<DataSourceJoinMode, DataSourceFetchMode>, string>
                {
                    { Tuple.Create(DataSourceJoinMode.EqualTo, DataSourceFetchMode.ForceFetch), "=" },
                    { Tuple.Create(DataSourceJoinMode.EqualTo, DataSourceFetchMode.FilterIfNotFetched), "=*" },
                    { Tuple.Create(DataSourceJoinMode.Like, DataSourceFetchMode.FilterIfNotFetched), "~" },
                    { Tuple.Create(DataSourceJoinMode.Like, DataSourceFetchMode.ForceFetch), "~-" }
                };

        private static readonly Dictionary<DataSourceJoinMode, string> JoinCodeLookup = new Dictionary<DataSourceJoinMode, string>
                                                                                        {
                                                                                            { DataSourceJoinMode.EqualTo, "=" },
                                                                                            { DataSourceJoinMode.Like, "~" }
                                                                                        };

        private static readonly Dictionary<SavedQueryLocation, string> ContextLocationLookup =
            new Dictionary<SavedQueryLocation, string>
                {
                    {SavedQueryLocation.Personal, "1"},
                    {SavedQueryLocation.Common, "2"}
                };

        private static int CacheSuffixCount;

        public string BuildAtlasLookupFormula(ClientQuery query)
        {
            if (query.GetPresentationType() != typeof(LookupPresentation))
            {
                ThrowMismatchedQueryType("lookup query", query.GetPresentationType().Name);
            }

            string connection;
            string dataSources;
            string tableRelations;
            string serverRelations;
            string outputFields;
            string masterColumns;
            string unionColumns;
            string filters;
            var dataToLookUpParams = BuildUnionQueryParameters(query, out connection, out dataSources, out tableRelations, out serverRelations, out outputFields, out masterColumns, out unionColumns, out filters);

            var paramList = new List<string>();
            paramList.Add(connection);
            paramList.Add(dataSources);
            paramList.Add(tableRelations);
            paramList.Add(serverRelations);
            paramList.Add(outputFields);
            paramList.Add(masterColumns);
            paramList.Add(unionColumns);

            paramList.Add(Quote(query.Lookup.ReturnColumnIndex.ToString(CultureInfo.InvariantCulture)));
            paramList.Add(Quote(query.Lookup.ReturnValue));
            if (dataToLookUpParams.Any())
            {
                paramList.Add(filters);
                paramList.AddRange(dataToLookUpParams);
            }

            CheckParameterOutOfBounds(paramList);

            return string.Format("Atlas6Lookup({0})", string.Join(",", paramList));
        }

        public static string GetUniqueCacheSuffix()
        {
            return (CacheSuffixCount++).ToString("X");
        }

        public string BuildAtlasCacheFormula(ClientQuery query)
        {
            var paramList = BuildAtlasCacheFormulaParameters(query);
            return string.Format("Atlas6Cache({0})", string.Join(",", paramList));
        }

        public List<string> BuildAtlasCacheFormulaParameters(ClientQuery query)
        {
            if (query.GetPresentationType() != typeof(CachePresentation))
            {
                ThrowMismatchedQueryType("cache query", query.GetPresentationType().Name);
            }

            var name = query.UnionQuery.PrimaryMasterQuery.Attributes[AtlasQueryAttributeName.CacheName];
            var paramList = new List<string>
                             {
                                 Quote(name),
                                 Quote(GetUniqueCacheSuffix())
                            };
            CheckParameterOutOfBounds(paramList);

            return paramList;
        }

        private List<string> BuildUnionQueryParameters(ClientQuery query, out string connection, out string dataSources, out string tableRelations, out string serverRelations, out string outputFields, out string masterColumns, out string unionColumns, out string filters)
        {
            var queriesToLookUpParams = new List<string>();

            var allConnections = new List<string>();
            var allDataSources = new List<string>();
            var allTableRelations = new List<string>();
            var allServerRelations = new List<string>();
            var allOutputFields = new List<string>();
            var allFilters = new List<string>();
            var allMasterColumns = new List<string>();
            var unionQuery = query.UnionQuery;
            foreach (var masterQuery in unionQuery.MasterQueries)
            {
                List<string> serverDataSources;
                List<string> serverOutputFields;
                List<string> serverFilters;
                List<string> serverCriteria;
                List<string> serverTableRelation;
                var masterOutputFields = BuildServerQueriesParameters(masterQuery, allConnections,
                                                                out serverDataSources, out serverOutputFields, out serverFilters, out serverCriteria, out serverTableRelation);

                var masterRelations = BuildMasterQueryRelations(masterQuery);
                var masterQueryColumns = BuildMasterQueryColumns(masterQuery, masterOutputFields);

                allDataSources.Add(string.Join(",", serverDataSources));
                allTableRelations.Add(string.Join(",", serverTableRelation));
                allOutputFields.Add(string.Join(",", serverOutputFields));
                allServerRelations.Add(string.Join(",", masterRelations));
                allFilters.Add(string.Join(",", serverFilters));
                allMasterColumns.Add(string.Join(",", masterQueryColumns));
                queriesToLookUpParams.AddRange(serverCriteria);
            }

            var unionColumnsParam = new List<string>();
            for (var i = 0; i < unionQuery.Columns.Count; i++)
            {
                var unionColumn = unionQuery.Columns[i];
                if (unionColumn is RankColumn)
                {
                    unionColumnsParam.Add("R");
                    continue;
                }
                var mq = unionQuery.MasterQueries.First(mqa => mqa.Columns.Contains(unionColumn));
                var columnIndex = unionQuery.MasterQueries.IndexOf(mq);

                unionColumnsParam.Add(columnIndex.ToString(CultureInfo.InvariantCulture));
            }

            connection = Quote(string.Join("|", allConnections));
            dataSources = Quote(string.Join("|", allDataSources));
            tableRelations = Quote(string.Join("|", allTableRelations));
            serverRelations = Quote(string.Join("|", allServerRelations));
            outputFields = Quote(string.Join("|", allOutputFields));
            masterColumns = Quote(string.Join("|", allMasterColumns));
            unionColumns = Quote(string.Join(",", unionColumnsParam));
            filters = Quote(string.Join("|", allFilters));
            return queriesToLookUpParams;
        }

        private static void CheckParameterOutOfBounds(List<string> param)
        {
            var parameterTooLong = param.FirstOrDefault(p => p.Length >= 255);
            if (parameterTooLong != null)
                throw new Exception(string.Format("Parameter too long: '{0}'", parameterTooLong));
        }

        public string BuildAtlasFormulaUDF(ClientQuery query)
        {
            var paramList = BuildAtlasFormulaParameters(query);
            return string.Format("Atlas6({0})", string.Join(",", paramList));
        }

        public string BuildAtlasFormulaNative(ClientQuery query, object value)
        {
            if (query.Presentation is FormulaPresentation)
            {
                var paramList = BuildAtlasFormulaParameters(query);
                return ExcelFormulaParser.GenerateNativeFormula("Atlas6", string.Empty, string.Join(",", paramList), value);
            }

            if (query.Presentation is CachePresentation)
            {
                var paramList = BuildAtlasCacheFormulaParameters(query);
                return ExcelFormulaParser.GenerateNativeFormula("Atlas6Cache", string.Empty, string.Join(",", paramList), value);
            }
            throw new Exception("Unsupported query formula type: " + query.Presentation.GetType().Name);
        }

        private List<string> BuildAtlasFormulaParameters(ClientQuery query)
        {
            if (query.GetPresentationType() != typeof(FormulaPresentation))
            {
                ThrowMismatchedQueryType("formula query", query.GetPresentationType().Name);
            }

            var connections = new List<string>();

            var usedDataSources = new List<string>();
            var usedTableRelations = new List<string>();
            var usedOutputFields = new List<string>();
            var usedFilters = new List<string>();
            var usedCriteria = new List<string>();
            foreach (var masterQuery in query.UnionQuery.MasterQueries)
            {
                List<string> serverDataSources;
                List<string> serverOutputFields;
                List<string> serverFilters;
                List<string> serverCriteria;
                List<string> serverTableRelation;
                BuildServerQueriesParameters(masterQuery, connections,
                                             out serverDataSources, out serverOutputFields, out serverFilters, out serverCriteria, out serverTableRelation);
                usedDataSources.Add(string.Join(",", serverDataSources));
                usedTableRelations.Add(string.Join(",", serverTableRelation));
                usedOutputFields.Add(string.Join(",", serverOutputFields));
                usedFilters.Add(string.Join(",", serverFilters));
                usedCriteria.AddRange(serverCriteria);
            }

            var usedContexts = query.ContextQueries.Select(context =>
                                                               {
                                                                   var contextLocation = ContextLocationLookup[SavedQueryLocation.Personal];

                                                                   var savedQuery = context.QueryInfo;
                                                                   if (savedQuery != null && !ContextLocationLookup.TryGetValue(savedQuery.Location, out contextLocation))
                                                                   {
                                                                       throw new Exception(string.Format("Unsupported context query location: '{0}'", savedQuery.Location));
                                                                   }

                                                                   if (string.IsNullOrEmpty(context.Condition))
                                                                   {
                                                                       return string.Format("{0}|{1}", contextLocation, context.Id);
                                                                   }

                                                                   return string.Format("({0}){1}|{2}", context.Condition, contextLocation, context.Id);
                                                               });


            var paramList = new List<string>();
            paramList.Add(Quote(string.Join("|", connections)));

            var usedDataSourcesString = Quote(string.Join("|", usedDataSources));
            usedDataSourcesString = Regex.Replace(usedDataSourcesString, @"=([^,""|]+)", (Match match) => string.Format("\"&{0}&\"", match.Groups[1].Value));

            paramList.Add(usedDataSourcesString);
            paramList.Add(Quote(string.Join("|", usedTableRelations)));
            paramList.Add(Quote(string.Join("|", usedOutputFields)));

            var invertSign = query.Formula.Style.IsInvertSign;

            string invertSignFlag = string.Empty;
            if (invertSign)
                invertSignFlag = '#' + "i" + '#';

            string validFormula = query.Formula.Formula;
            if (!string.IsNullOrEmpty(validFormula))
                validFormula = validFormula.Replace("\"", "\"\"");

            paramList.Add(Quote(invertSignFlag + validFormula));
            paramList.Add(Quote(string.Join("?", usedContexts)));
            if (usedCriteria.Any())
            {
                paramList.Add(Quote(string.Join("|", usedFilters)));
                paramList.AddRange(usedCriteria);
            }

            CheckParameterOutOfBounds(paramList);

            return paramList;
        }

        private static void ThrowMismatchedQueryType(string expected, string actual)
        {
            throw new Exception(string.Format("Expected {0} but was {1}", expected, actual));
        }

        private static List<string> BuildMasterQueryColumns(IMasterQuery master, List<FieldOutputField> allOutputFields)
        {
            var values = new List<string>();
            foreach (var column in master.Columns)
            {
                string index = string.Empty;
                if (column is FieldColumn)
                {
                    var fieldColumn = (FieldColumn)column;
                    index = allOutputFields.IndexOf(fieldColumn.Field).ToString();
                }
                else if (column is FormatColumn)
                {
                    var formatColumn = (FormatColumn)column;
                    index = string.Format("({0})", formatColumn.Formula);
                }

                values.Add(index);
            }

            return values;
        }

        private static List<string> BuildMasterQueryRelations(IMasterQuery master)
        {
            var relations = new List<string>();
            foreach (var relation in master.ServerQueryRelations)
            {
                var join = JoinCodeLookup[relation.JoinMode];

                foreach (var fieldPair in relation.PrimaryKeyRelation.Zip(relation.ForeignKeyRelation, (primary, foreign) => new { primary, foreign }))
                {
                    var primary = fieldPair.primary;
                    var foreign = fieldPair.foreign;
                    int indexPrimary = master.ServerQueries[relation.PrimaryServerQueryIndex].Fields.IndexOf((FieldOutputField)primary);
                    int indexSecondary = master.ServerQueries[relation.SecondaryServerQueryIndex].Fields.IndexOf((FieldOutputField)foreign);

                    var primaryQueryName = string.Format("{0}.{1}", relation.PrimaryServerQueryIndex, indexPrimary);
                    var secondaryQueryName = string.Format("{0}.{1}", relation.SecondaryServerQueryIndex, indexSecondary);

                    relations.Add(string.Format("{0}{1}{2}", primaryQueryName, join, secondaryQueryName));
                }
            }
            return relations;
        }

        private List<FieldOutputField> BuildServerQueriesParameters(IMasterQuery master, List<string> connections, out List<string> serverDataSources,
                                                        out List<string> serverOutputFields, out List<string> serverFilters, out List<string> serverCriteria, out List<string> serverTableRelation)
        {
            var outputFields = new List<FieldOutputField>();

            serverDataSources = new List<string>();
            serverOutputFields = new List<string>();
            serverFilters = new List<string>();
            serverCriteria = new List<string>();
            serverTableRelation = new List<string>();
            var dsIndexLookup = new List<string>();
            foreach (var serverQuery in master.ServerQueries)
            {
                // Connection
                var connection = serverQuery.DataConnection.Name;
                if (!connections.Contains(connection))
                {
                    connections.Add(connection);
                }
                var index = connections.IndexOf(connection);

                // DataSource
                var isFirstDsFromConnection = false;
                foreach (var dataSource in serverQuery.DataSourcesList)
                {
                    string dataSourceString;
                    if (!string.IsNullOrEmpty(dataSource.RefersTo))
                    {
                        dataSourceString = string.Format("={0}", dataSource.RefersTo);
                    }
                    else
                    {
                        var type = dataSource.DataSourceType;
                        var name = dataSource.Name;
                        dataSourceString = string.Format("{0}.[{1}]", DsTypeToCodeLookup[type], name);

                        if (!isFirstDsFromConnection)
                        {
                            if (index > 0)
                            {
                                dataSourceString = index + "." + dataSourceString;
                            }
                            isFirstDsFromConnection = true;
                        }
                    }

                    serverDataSources.Add(dataSourceString);

                    dsIndexLookup.Add(dataSource.Key);
                }

                // DataSource - table joins
                foreach (var tr in serverQuery.DataSourcesList.Where(ds => !string.IsNullOrEmpty(ds.ParentFieldDataSourceKey)))
                {
                    var dsFieldIndex = dsIndexLookup.IndexOf(tr.Key);
                    var dsParentFieldIndex = dsIndexLookup.IndexOf(tr.ParentFieldDataSourceKey);

                    var parentFieldName = tr.ParentFieldName;
                    var relatedFieldName = tr.RelatedFieldName;
                    var relatedField = parentFieldName;
                    if (dsParentFieldIndex > 0)
                    {
                        relatedField = string.Format("{0}.{1}", dsParentFieldIndex, relatedField);
                    }
                    string joinCode = JoinFetchLookup[Tuple.Create(tr.JoinMode, tr.FetchMode)];

                    string fieldName;
                    if (tr.IsRelationJoin)
                    {
                        fieldName = string.Format("{0}", dsFieldIndex);
                    }
                    else
                    {
                        fieldName = string.Format("{0}.{1}", dsFieldIndex, relatedFieldName);
                    }

                    serverTableRelation.Add(string.Format("{0}{1}{2}", relatedField, joinCode, fieldName));

                }

                // Master fields
                foreach (var field in serverQuery.Fields)
                {
                    var columnNameString = field.Name;

                    int dsIndex = dsIndexLookup.IndexOf(field.DataSourceKey);

                    if (dsIndex > 0)
                    {
                        columnNameString = string.Format("{0}.{1}", dsIndex, columnNameString);
                    }

                    var aggregation = field.Aggregation;
                    if (aggregation != Aggregation.None)
                    {
                        columnNameString = string.Format("{0}({1})", aggregation, columnNameString);
                    }

                    if (field.SortOrder != SortOrder.NotSorted)
                    {
                        columnNameString = string.Format("{0}({1})", SortLookup[field.SortOrder], columnNameString);
                    }

                    serverOutputFields.Add(columnNameString);
                    outputFields.Add(field);
                }

                // Filter fields
                foreach (var filter in serverQuery.GetRangeFields())
                {
                    var filterString = filter.Name;

                    int dsIndex = dsIndexLookup.IndexOf(filter.DataSourceKey);

                    if (dsIndex > 0)
                    {
                        filterString = string.Format("{0}.{1}", dsIndex, filterString);
                    }

                    if (filter.IsPassThroughFilter)
                    {
                        filterString = '#' + "p" + '#' + filterString;
                    }

                    serverFilters.Add(filterString);

                    var filterValue = (filter.Value ?? string.Empty).ToString();
                    if (filter.Attributes.ContainsKey("RefersTo"))
                    {
                        filterValue = filter.Attributes["RefersTo"];
                    }

                    if (filterValue.StartsWith("="))
                    {
                        serverCriteria.Add(filterValue.Substring(1));
                    }
                    else
                    {
                        serverCriteria.Add(Quote(filterValue));
                    }
                }
            }

            return outputFields;
        }

        string Quote(string item)
        {
            return '\"' + item + '\"';
        }
    }
}
