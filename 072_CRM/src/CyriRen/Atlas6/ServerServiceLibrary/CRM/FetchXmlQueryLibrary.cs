/*
 * Turns an Atlas query description into a FetchXML string for the CRM service. GenerateFetchXML
 * builds a FetchType object graph for the primary data source. It adds output attributes, one OR
 * filter per range field through AddFilter, and a link-entity per child data source through
 * addLinkEntity, which recurses through nested children. When any output field of any data source
 * in DataSourcesList has an aggregation, the whole graph switches to aggregate mode: plain fields
 * become group-by attributes, DateTime fields become day, month and year groupings, and aggregated
 * fields become count or sum attributes. The finished graph is serialized with XmlSerializer into
 * a UTF-16 string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.Query;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.ServerServiceLibrary.CRM
{
    /// <summary>
    /// Every member is static and works only on its arguments and on ServerCache lookups.
    /// </summary>
    class FetchXmlQueryLibrary
    {
        /// <summary>
        /// Returns the serialized fetch document for one page. pageCookie and pageNumber go into
        /// the paging attributes; a null cookie leaves the cookie attribute out, while the page
        /// number is always written.
        /// </summary>
        public static string GenerateFetchXML(IServerQuery query, CrmService crmService, string pageCookie, int pageNumber)
        {
            // Maps query-level keys to Atlas fields. Only addLinkEntity reads it, to find the
            // alias under which each linked field is grouped or aggregated.
            Dictionary<string, AtlasCrmFieldMapping> fieldMapping = CrmUtility.CreateQueryDataSourceKeyMapping(query);
            DataSource primaryDataSource = query.PrimaryDataSource;
                       

            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(FetchType));

            FetchType fetchXmlObj = new FetchType();
            fetchXmlObj.mapping = FetchTypeMapping.logical;
            // Aggregate mode is decided once for the whole query, so a single aggregated field in
            // any data source makes every plain field in every entity a group-by attribute.
            bool aggregateCheck = query.DataSourcesList.SelectMany<DataSource,FieldOutputField>(ds => ds.OutputFields.Values).Any(f => f.Aggregation != Aggregation.None);

            if (aggregateCheck)
            {
                // Aggregate fetches set aggregate and leave distinct unspecified, so the
                // serializer omits the distinct attribute.
                fetchXmlObj.aggregate = true;
                fetchXmlObj.aggregateSpecified = true;
                fetchXmlObj.distinct = false;
                fetchXmlObj.distinctSpecified = false;
                fetchXmlObj.mapping = FetchTypeMapping.logical;
            }


            FetchEntityType fetchXmlEntityObj = new FetchEntityType();
            fetchXmlEntityObj.name = primaryDataSource.Name;
            // Collects the attribute, filter and link-entity elements in the order they are
            // serialized under the entity: attributes first, then filters, then links.
            List<object> mixedFieldsCollection = new List<object>();

            foreach (KeyValuePair<string, FieldOutputField> datasourceField in primaryDataSource.OutputFields)
            {
                // Without aggregation, each output field becomes a plain attribute with no alias.
                if(!aggregateCheck)
                    mixedFieldsCollection.Add(new FetchAttributeType { name = CrmUtility.GetFieldName(datasourceField.Key) } );
                else if(datasourceField.Value.Aggregation == Aggregation.None)
                {
                    // A DateTime field is grouped by its day, month and year parts, giving three
                    // attributes whose aliases carry no data-source prefix at the root level.
                    if (datasourceField.Value.Type.Equals("DateTime"))
                    {
                        mixedFieldsCollection.AddRange(dateFetchAttributeType(datasourceField.Key));
                    }
                    else
                    {
                        // Other non-aggregated fields are grouped by value and aliased with their
                        // own field name, so the result column keeps that name.
                        FetchAttributeType attr = new FetchAttributeType { name = CrmUtility.GetFieldName(datasourceField.Key), groupby = FetchBoolType.@true, groupbySpecified = true, alias = CrmUtility.GetFieldName(datasourceField.Key) };
                        mixedFieldsCollection.Add(attr);
                    }
                }
                else
                {
                    // Only Count and Sum are translated; any other aggregation aborts the whole
                    // generation with NotImplementedException.
                    if (datasourceField.Value.Aggregation != Aggregation.Count && datasourceField.Value.Aggregation != Aggregation.Sum)
                        throw new NotImplementedException();

                    AggregateType aggregateType = datasourceField.Value.Aggregation == Aggregation.Count? AggregateType.count : AggregateType.sum;
                    mixedFieldsCollection.Add(new FetchAttributeType { name = CrmUtility.GetFieldName(datasourceField.Key), aggregate=aggregateType, aggregateSpecified = true,alias = CrmUtility.GetFieldName(datasourceField.Key) });
                }
            }

            #region apply global Filter
            // Each range field of the primary data source becomes its own filter element;
            // AddFilter splits and parses the value string.
            mixedFieldsCollection.AddRange(AddFilter(primaryDataSource.RangeFields, primaryDataSource.Name,crmService.ServerDateFormat));
            #endregion
            foreach (KeyValuePair<string, DataSource> childDataSource in query.PrimaryDataSource.ChildDataSources)
            {
                // Child data sources become link-entities and receive the query-wide aggregate
                // flag, so linked fields follow the same group-by rules.
                mixedFieldsCollection.Add(addLinkEntity(childDataSource.Value,crmService, aggregateCheck, fieldMapping));
            }

            #region Query Construction

            // With no fields, filters or links, Items is left unset and the entity element is
            // written without children.
            if (mixedFieldsCollection.Count() > 0)
            {
                fetchXmlEntityObj.Items = new object[mixedFieldsCollection.Count()];
                fetchXmlEntityObj.Items = mixedFieldsCollection.ToArray();
            }

            if(pageCookie != null)
            {
                fetchXmlObj.pagingcookie = pageCookie;
            }
            // The page number is written as a string even when no cookie is supplied.
            fetchXmlObj.page = pageNumber.ToString();
            fetchXmlObj.Items = new object[1];
            fetchXmlObj.Items[0] = fetchXmlEntityObj;

            #endregion

            System.Xml.Serialization.XmlSerializer fetchXmlSzer = new System.Xml.Serialization.XmlSerializer(typeof(FetchType));
            MemoryStream memoryStream = new MemoryStream();
            // Encoding.Unicode writes UTF-16 with a byte-order mark at the start of the stream.
            XmlTextWriter xw = new XmlTextWriter(memoryStream, Encoding.Unicode);
            fetchXmlSzer.Serialize(xw, fetchXmlObj);
            memoryStream = (MemoryStream)xw.BaseStream;

            // Decoding the raw bytes keeps the byte-order mark as the first character, and
            // Substring(1) drops it so the returned text begins with the XML itself.
            return (new UnicodeEncoding().GetString(memoryStream.ToArray())).Substring(1);
        }

        /// <summary>
        /// Builds the three date-grouping attributes for a DateTime field. With dsName "c1" and a
        /// key whose field name is "created", the aliases are c1.FetchDay_created,
        /// c1.FetchMonth_created and c1.FetchYear_created. With the default empty dsName they are
        /// FetchDay_created and so on.
        /// </summary>
        private static List<object> dateFetchAttributeType(string key, string dsName = "")
        {
            List<object> mixedFieldsCollection = new List<object>();
            string aliasDay, aliasMonth, aliasYear;
            if(dsName != "")
            {
                aliasDay = string.Format("{0}.FetchDay_{1}", dsName, CrmUtility.GetFieldName(key));
                aliasMonth = string.Format("{0}.FetchMonth_{1}", dsName, CrmUtility.GetFieldName(key));
                aliasYear = string.Format("{0}.FetchYear_{1}", dsName, CrmUtility.GetFieldName(key));
            }else
            {
                aliasDay = string.Format("FetchDay_{0}", CrmUtility.GetFieldName(key));
                aliasMonth = string.Format("FetchMonth_{0}", CrmUtility.GetFieldName(key));
                aliasYear = string.Format("FetchYear_{0}", CrmUtility.GetFieldName(key));
            }
            // All three attributes read the same column and differ only in alias and dategrouping;
            // the Day, Month and Year alias prefixes keep them apart.
            FetchAttributeType attrD = new FetchAttributeType { name = CrmUtility.GetFieldName(key), groupby = FetchBoolType.@true, groupbySpecified = true, alias = aliasDay, dategrouping=DateGroupingType.day,dategroupingSpecified = true};
            FetchAttributeType attrM = new FetchAttributeType { name = CrmUtility.GetFieldName(key), groupby = FetchBoolType.@true, groupbySpecified = true, alias = aliasMonth, dategrouping=DateGroupingType.month, dategroupingSpecified = true };
            FetchAttributeType attrY = new FetchAttributeType { name = CrmUtility.GetFieldName(key), groupby = FetchBoolType.@true, groupbySpecified = true, alias = aliasYear, dategrouping=DateGroupingType.year, dategroupingSpecified = true };

            mixedFieldsCollection.Add(attrD);
            mixedFieldsCollection.Add(attrM);
            mixedFieldsCollection.Add(attrY);

            return mixedFieldsCollection;
        }

        
       

        /// <summary>
        /// Turns each filter field into one filter element of type or, so a row matches if it meets
        /// any of that field's listed values. sourceTable selects the cached entity used for enum
        /// lookups, and dateFormat is passed on to the date condition builder.
        /// </summary>
        public static List<filter> AddFilter(Dictionary<string, Field> datasourceFilter, string sourceTable,string dateFormat)
        {
            List<filter> filterCollection = new List<filter>();

            Entity atlasEntity = ServerCache.Instance.GetEntity(sourceTable);
            foreach(KeyValuePair<string,Field> field in datasourceFilter)
            {
                filter filterObj = new filter();
                filterObj.type = filterType.or;
                List<object> mixFilterCollection = new List<object>();

                List<string> multipleValues;
                // Normal filters are comma lists, so "A,B" gives two values. A pass-through filter
                // keeps its whole value, commas included, as a single value.
                if(!field.Value.IsPassThroughFilter)
                { 
                    multipleValues= field.Value.Value.ToString().Split(',').ToList();
                }else
                {
                    multipleValues = new List<string>();
                    multipleValues.Add(field.Value.Value.ToString());
                }

                // Enum filters arrive as item names and are swapped for stored enum values by
                // matching each name case-insensitively against the Name attribute of the enum
                // entity's fields.
                if (field.Value.Attributes["Type"].Equals("Enum"))
                {
                    KeyValuePair<string, EntityField> enumValue = atlasEntity.Fields.Where(r => { return r.Key.Equals(field.Value.Name); }).FirstOrDefault();
                    string enumType = enumValue.Value.Attributes.Where(i => i.Key.Equals("EnumType")).FirstOrDefault().Value;
                    List<string> newmultipleValues = new List<string>();
                    int? enumId = ServerCache.Instance.GetEnumIdBasedOnEnumName(enumType);
                    // Only a found, non-zero enum id replaces the values. Names with no match are
                    // dropped, and a missing enum entity leaves an empty list, so the filter gets
                    // no conditions. When the enum type is unknown, the original names are kept.
                    if (enumId != null && enumId != 0)
                    {
                        Entity enums = ServerCache.Instance.GetEnum((int)enumId);
                        if (enums != null)
                        {
                            foreach (string input in multipleValues)
                            {
                                IEnumerable<KeyValuePair<string, EntityField>> enumItem = enums.Fields.Where(r => { return (r.Value.Attributes["Name"].Equals(input, StringComparison.InvariantCultureIgnoreCase)); });
                                if (enumItem.Count() >= 1)
                                {
                                    foreach(KeyValuePair<string, EntityField> enumF in enumItem)
                                    {
                                        if (enumF.Value != null)
                                        {
                                            // Every enum item whose name matches is added, so
                                            // duplicate names yield several values.
                                            newmultipleValues.Add(enumF.Value.Attributes["EnumValue"]);
                                        }
                                    }
                                    
                                }
                            }
                        }
                        multipleValues = newmultipleValues;
                    }
                }

                foreach (string VARIABLE in multipleValues)
                {
                    // DateTime fields go through the date parser, whose null result for "*" adds
                    // no condition; all other types go through the general parser.
                    if (!field.Value.Attributes["Type"].Equals("DateTime"))
                    {
                        mixFilterCollection.Add(createFilterCondition(VARIABLE, field.Value.Name));
                    }
                    else
                    {
                        object objCreateDateFilterCondition = createDateFilterCondition(VARIABLE,field.Value.Name,dateFormat);
                        if (null != objCreateDateFilterCondition)
                            mixFilterCollection.Add(objCreateDateFilterCondition);
                    }
                }
                // An empty value list still adds a filter element, with an empty Items array.
                filterObj.Items = new object[mixFilterCollection.Count()];
                filterObj.Items = mixFilterCollection.ToArray();
                filterCollection.Add(filterObj);
            }
            return filterCollection;
        }

        /// <summary>
        /// Parses one date value. "*" returns null, meaning no condition, and "X..Y" becomes a
        /// nested and-filter of ge X and le Y. "&gt;X" and "&lt;X" map to inclusive ge and le, an
        /// empty string tests for null, and anything else tests equality. The range test runs
        /// first, so "&gt;5..9" is a range from "&gt;5" to "9".
        /// </summary>
        private static object createDateFilterCondition(string individualField, string fieldName, string dateFormat)
        {
            object singleConditionObj = null;
            
            if (!individualField.Equals("*"))
            {
                if (individualField.Contains(".."))
                {
                    // Splits at the first "..", so "10..20" gives val1 "10" and val2 "20"; a
                    // missing side becomes an empty string.
                    int breakIndex = individualField.IndexOf("..");
                    string val1 = individualField.Substring(0, breakIndex);
                    string val2 = individualField.Substring(breakIndex + 2);

                    try
                    {
                        singleConditionObj = new filter();

                        (singleConditionObj as filter).type = filterType.and;
                        (singleConditionObj as filter).Items = new condition[2] { 
                            new condition() { 
                                attribute = fieldName, @operator = @operator.ge, value = val1 }, 
                                new condition() { attribute = fieldName, @operator = @operator.le, value = val2 } };

                    }catch
                    {
                        // Any exception while building the range yields null, which AddFilter
                        // skips.
                        return null;
                    }
                }
                else if (individualField.StartsWith(">"))
                {
                    //Single condition : greater than condition
                    singleConditionObj = new condition();
                    (singleConditionObj as condition).attribute = fieldName;
                    (singleConditionObj as condition).@operator = @operator.ge;
                    (singleConditionObj as condition).value = individualField.Substring(1);
                }
                else if (individualField.StartsWith("<"))
                {
                    //Single condition : Less than condition
                    singleConditionObj = new condition();
                    (singleConditionObj as condition).attribute = fieldName;
                    (singleConditionObj as condition).@operator = @operator.le;
                    (singleConditionObj as condition).value = individualField.Substring(1);
                }
                else
                {
                    singleConditionObj = new condition();
                    (singleConditionObj as condition).attribute = fieldName;
                    // The null operator carries no value and matches rows where the field has no
                    // value.
                    if (!string.IsNullOrEmpty(individualField))
                    {
                        (singleConditionObj as condition).@operator = @operator.eq;
                        (singleConditionObj as condition).value = individualField;
                    }
                    else
                    { 
                        (singleConditionObj as condition).@operator = @operator.@null;
                    }
                }
            }
            return singleConditionObj;
        }

        /// <summary>
        /// Parses one non-date value by testing prefixes and wildcards in a fixed order, and the
        /// first match wins. "!" is tested first, so "!*a*" is a not-equal test against the literal
        /// "*a*". Two or more "*" anywhere take precedence over a single leading or trailing one.
        /// "&gt;" and "&lt;" map to strict gt and lt, unlike the inclusive date forms. ".." is
        /// tested after them, so "&gt;1..5" is gt "1..5".
        /// </summary>
        private static condition createFilterCondition(string individualField,string fieldName)
        {
            condition singleConditionObj = new condition();
            if (individualField.StartsWith("!"))
            {
                singleConditionObj.attribute = fieldName;
                singleConditionObj.@operator = @operator.neq;
                singleConditionObj.value = individualField.Substring(1);
            }
            else if (Regex.IsMatch(individualField, @"^[\w\W]*\*[\w\W]*\*[\w\W]*"))
            {
                //Condition: Contains Operator | eg: "cost-15000*values*from"
                individualField = individualField.Replace('*','%');
                // After each "*" is replaced with %, "*abc*" is matched as "%abc%" and "a*b*c" as
                // "a%b%c".
                singleConditionObj.attribute = fieldName;
                singleConditionObj.@operator = @operator.like;
                singleConditionObj.value = individualField;
            }
            else if (individualField.StartsWith("*"))
            {
                //Condition: Ends With | eg: cost-*15000
                singleConditionObj.attribute = fieldName;
                // Reached only with a single "*"; a bare "*" gives endswith with an empty value.
                singleConditionObj.@operator = @operator.endswith;
                singleConditionObj.value = individualField.Substring(1);
            }
            else if (individualField.EndsWith("*"))
            {
                //Condition: Begins With | eg: cost-150*
                singleConditionObj.attribute = fieldName;
                singleConditionObj.@operator = @operator.beginswith;
                // Drops the trailing star, so "150*" becomes a begins-with test on "150".
                singleConditionObj.value = individualField.Substring(0, individualField.Length - 1);
            }
            else if (individualField.StartsWith(">"))
            {
                //Condition: greater than | eg : cost->15000
                singleConditionObj.attribute = fieldName;
                singleConditionObj.@operator = @operator.gt;
                singleConditionObj.value = individualField.Substring(1);
            }
            else if (individualField.StartsWith("<"))
            {
                //Condition: less than | eg: cost-<147439
                singleConditionObj.attribute = fieldName;
                singleConditionObj.@operator = @operator.lt;
                singleConditionObj.value = individualField.Substring(1);
            }
            else if (individualField.Contains(".."))
            {
                // A between test holds its bounds as two value items instead of the value
                // attribute, so "10..20" gives the items 10 and 20.
                int breakIndex = individualField.IndexOf("..");
                string val1 = individualField.Substring(0, breakIndex);
                string val2 = individualField.Substring(breakIndex + 2);

                singleConditionObj.attribute = fieldName;
                singleConditionObj.@operator = @operator.between;
                singleConditionObj.Items = new conditionValue[]{ 
                    new conditionValue(){Value = val1},
                    new conditionValue(){Value = val2}
                };
            }
            else
            {
                //Condition equal : eg: cost = 20.00
                singleConditionObj.attribute = fieldName;
                // An empty string becomes a null test, and the empty value is still assigned.
                singleConditionObj.@operator = string.IsNullOrEmpty(individualField) ? @operator.@null : @operator.eq;
                singleConditionObj.value = individualField;
            }
            return singleConditionObj;
        }
        /// <summary>
        /// Reports whether the entity field whose key equals the given name has an EnumType
        /// attribute.
        /// </summary>
        private static bool isEnumField(Entity atlasEntity, string field)
        {
            return atlasEntity.Fields.Where(r => { return r.Key.Equals(field); }).FirstOrDefault().Value.Attributes.ContainsKey("EnumType");
        }

        /// <summary>
        /// Builds the link-entity for one child data source and, recursively, for its own children.
        /// Its elements follow the root order: output attributes, then range filters, then nested
        /// links.
        /// </summary>
        public static FetchLinkEntityType addLinkEntity(DataSource childDataSource, CrmService crmService,bool aggregate,Dictionary<string,AtlasCrmFieldMapping> fieldMapping)
        {
            FetchLinkEntityType fetchLink = null;
            // Relations are looked up on the parent data source's cached entity, keyed by the
            // child's ParentFieldName.
            Entity atlasEntity = ServerCache.Instance.GetEntity(childDataSource.ParentDataSourceName);
            if (childDataSource.IsRelationJoin)
            {
                // A relation join takes its table and join columns from the relation whose Name
                // attribute equals ParentFieldName; link-type is written only for outer joins.
                EntityRelation entorRelation = atlasEntity.Relations.Where(rel => { return rel.Attributes["Name"].Equals(childDataSource.ParentFieldName); }).FirstOrDefault();
                if(null != entorRelation)
                {
                    fetchLink = new FetchLinkEntityType();
                    fetchLink.name = entorRelation.Attributes["Table"];
                    fetchLink.from = entorRelation.Attributes["RelatedField"];
                    fetchLink.to = entorRelation.Attributes["Field"];

                    if (childDataSource.JoinMode == DataSourceJoinMode.OuterJoin)
                    {
                        fetchLink.linktype = "outer";
                    }
                }
            }
            else
            {
                fetchLink = new FetchLinkEntityType();

                fetchLink.name = childDataSource.Name;

                fetchLink.from = childDataSource.RelatedFieldName;
                fetchLink.to = childDataSource.ParentFieldName;
                // A direct join always sets link-type explicitly, either inner or outer.
                fetchLink.linktype = (childDataSource.JoinMode == DataSourceJoinMode.OuterJoin) ? "outer" : "inner";
            }
            List<object> tempList = new List<object>();
            foreach (KeyValuePair<string, FieldOutputField> field in childDataSource.OutputFields)
            {
                if (!aggregate)
                { 
                    tempList.Add(new FetchAttributeType { name = CrmUtility.GetFieldName(field.Key) });
                }
                else
                {
                    // In aggregate mode, a linked field takes its alias from the key of the first
                    // fieldMapping entry that points at this Atlas field, not from the field name
                    // as at the root.
                    string newAlias = fieldMapping.Where(r => { return r.Value.AtlasField.Equals(field.Key); }).FirstOrDefault().Key;
                    if (field.Value.Aggregation == Aggregation.None)
                    {
                        if (field.Value.Type.Equals("DateTime"))
                        {
                            // The alias text before the first "." becomes the prefix, so alias
                            // "c1.amount" gives "c1" and the date aliases become c1.FetchDay_ and
                            // so on.
                            string dsPrefix = newAlias.Substring(0, newAlias.IndexOf("."));
                            tempList.AddRange(dateFetchAttributeType(field.Key, dsPrefix));
                        }
                        else
                        {
                            FetchAttributeType attr = new FetchAttributeType { name = CrmUtility.GetFieldName(field.Key), groupby = FetchBoolType.@true, groupbySpecified = true, alias = newAlias};
                            tempList.Add(attr);
                        }
                    }
                    else
                    {
                        // As at the root, only Count and Sum are supported.
                        if (field.Value.Aggregation != Aggregation.Count && field.Value.Aggregation != Aggregation.Sum)
                            throw new NotImplementedException();

                        AggregateType aggregateType = field.Value.Aggregation == Aggregation.Count? AggregateType.count : AggregateType.sum;
                        tempList.Add(new FetchAttributeType { name = CrmUtility.GetFieldName(field.Key), aggregate=aggregateType, aggregateSpecified = true,alias = newAlias });
                    }
                }
            }
            #region apply global Filter
            // Filters use the child's own Name as the table for enum lookups.
            tempList.AddRange(AddFilter(childDataSource.RangeFields, childDataSource.Name, crmService.ServerDateFormat));
            #endregion

            foreach (KeyValuePair<string, DataSource> child in childDataSource.ChildDataSources)
            {
                // Nested children receive the same aggregate flag and field mapping.
                tempList.Add(addLinkEntity(child.Value,crmService,aggregate, fieldMapping));
            }
            fetchLink.Items = new object[tempList.Count];
            fetchLink.Items = tempList.ToArray();
            return fetchLink;
        }
    }
}
