/*
 * Extension helpers that read and write attributes on query objects and fill in display labels
 * from metadata fetched through the client service. UpdateColumnLabels first labels data sources
 * and fields through ResolveQueryLabels, then sets each column label, preferring a custom-label
 * attribute. Custom labels starting with "@" are label ids resolved through AtlasLabelResource or
 * the client; other values are used literally.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasClientServiceAppShared;

namespace CyriRen.Atlas40.UserControlsWPF.Common
{
    public static class AtlasQueryHelper
    {
        /// <summary>
        /// A missing "Name" attribute yields null rather than an exception; FieldLabel and
        /// GetLookupReturnValue follow the same pattern.
        /// </summary>
        public static string FieldName(this AxField field)
        {
            string val;
            if (!field.Attributes.TryGetValue("Name", out val))
            {
                val = null;
            }
            return val;
        }

        public static string FieldLabel(this AxField field)
        {
            string val;
            if (!field.Attributes.TryGetValue("Label", out val))
            {
                val = null;
            }
            return val;
        }

        public static string GetLookupReturnValue(this Query query)
        {
            string attrValue;
            if (!query.Attributes.TryGetValue(AtlasQueryAttributeName.LookupReturnValue, out attrValue))
            {
                attrValue = null;
            }
            return attrValue;
        }

        /// <summary>
        /// The indexer adds the attribute or overwrites an existing value.
        /// </summary>
        public static void SetLookupReturnValue(this Query query, string lookupValue)
        {
            query.Attributes[AtlasQueryAttributeName.LookupReturnValue] = lookupValue;
        }

        public static void UpdateColumnLabels(this Query query, ClientServiceResilientProxy client)
        {
            // When the query's data connection is not available, no labels are changed at all.
            if (client.DataConnectionAvailable(query.DataConnection.Name))
            {
                ResolveQueryLabels(query, client);

                foreach (Column i in query.Columns)
                {
                    // An AX field column takes its label from its first field only; if that
                    // field's table is not in the metadata, the column label is left as it was.
                    if (i.ColumnType == ColumnType.AXField && i.Fields.Count > 0)
                    {
                        Aot table = client.AotByName(query.DataConnection.Name, query.GetDataSource(i.Fields[0].DataSourceKey).Name);
                        if (table == null)
                        {
                            continue;
                        }
                        string label = table.Fields[i.Fields[0].Name].Attributes["Label"];
                        string colLabel = label;
                        string columnAlias;
                        // Custom label cases: empty uses the table label, "@…" is resolved as a
                        // label id, anything else is used literally; e.g. alias "Customer" makes
                        // the column label "Customer".
                        if (i.Attributes.TryGetValue(ColumnAttributes.CustomLabel, out columnAlias))
                        {
                            if (string.IsNullOrEmpty(columnAlias))
                            {
                                colLabel = label;
                            }
                            else if (columnAlias.StartsWith("@"))
                            {
                                colLabel = AtlasLabelResource.GetLabel(columnAlias);
                            }
                            else
                            {
                                colLabel = columnAlias;
                            }
                        }
                        i.Label = colLabel;
                    }
                    else if (i.ColumnType == ColumnType.Aggregate)
                    {
                        string val;
                        if (i.Attributes.TryGetValue(ColumnAttributes.CustomLabel, out val))
                        {
                            if (string.IsNullOrEmpty(val))
                            {
                                i.Attributes[ColumnAttributes.CustomLabel] = i.Label;
                            }
                            else if (val.StartsWith("@"))
                            {
                                i.Label = AtlasLabelResource.GetLabel(val);
                            }
                            else
                            {
                                i.Label = val;
                            }
                        }
                        else
                        {
                            i.Attributes[ColumnAttributes.CustomLabel] = i.Label;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data sources not found in the metadata keep their labels. For those found, range fields
        /// get Label and Type attributes and output fields get both the attributes and the
        /// properties. Fields absent from the table keep their old values.
        /// </summary>
        public static void ResolveQueryLabels(Query query, ClientServiceResilientProxy client)
        {
            foreach (var ds in query.DataSources)
            {
                var dsAot = client.AotByName(query.DataConnection.Name, ds.Name);
                if (dsAot != null)
                {
                    ds.Label = dsAot.Attributes["Label"];
                    foreach (Field f in ds.RangeFields.Values)
                    {
                        if (dsAot.Fields.ContainsKey(f.Name))
                        {
                            string _label = dsAot.Fields.ContainsKey(f.Name) ? dsAot.Fields[f.Name].Attributes["Label"] : string.Empty;
                            f.Attributes["Label"] = _label;

                            string _type = dsAot.Fields.ContainsKey(f.Name) ? dsAot.Fields[f.Name].Attributes["Type"] : string.Empty;
                            f.Attributes["Type"] = _type;
                        }
                    }

                    foreach (FieldOutputField f in ds.OutputFields.Values)
                    {
                        if (dsAot.Fields.ContainsKey(f.Name))
                        {
                            string _label = dsAot.Fields[f.Name].Attributes["Label"];
                            f.Attributes["Label"] = _label;
                            f.Label = _label;

                            string _type = dsAot.Fields[f.Name].Attributes["Type"];
                            f.Attributes["Type"] = _type;
                            f.Type = _type;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does not change the column. A non-empty custom label wins: "@…" values are trimmed and
        /// resolved by the client with a null language argument, others are returned as is.
        /// Otherwise the column's own Label is returned.
        /// </summary>
        public static string GetVisibleColumnLabel(this Column column, ClientServiceResilientProxy client)
        {
            string result;
            string alias;
            if (column.Attributes.TryGetValue(ColumnAttributes.CustomLabel, out alias) && !string.IsNullOrEmpty(alias))
            {
                if (alias.StartsWith("@"))
                {
                    result = client.GetLabelByLanguage(alias.Trim(), null);
                }
                else
                {
                    result = alias;
                }
            }
            else
            {
                result = column.Label;
            }
            return result;
        }
    }
}
