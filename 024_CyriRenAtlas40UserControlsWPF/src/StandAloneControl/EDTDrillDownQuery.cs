/*
 * Defines the two concrete drill-down queries and a column-to-EDT map entry. DrillDownQuery is a
 * top-level query with no parent. Whenever its query is replaced, it lists each column whose first
 * field has an extended data type in the AOT cache, so callers can tell which result columns carry
 * an EDT. EDTDrillDownQuery is bound to one EDT name and value. Before each run, it writes the
 * value into the first matching range field of each data source, then falls back to the base
 * reference resolution. Its header shows the EDT name and value.
 */
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.AxType;
using System.Collections.Generic;
using System;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    /// <summary>
    /// Links a result column key to the EDT name of that column's field.
    /// </summary>
    public class EDTColumnMap
    {
        public string EDTName { get; set; }
        public string ColumnName { get; set; }
    }

    public class DrillDownQuery : DrillDownQueryBase
    {
        private List<EDTColumnMap> _edtNames = new List<EDTColumnMap>();

        public List<EDTColumnMap> EDTNames
        {
            get { return _edtNames; }
            set { _edtNames = value; }
        }

        /// <summary>
        /// The parent is null, so RefersTo references are never filled from a selected row.
        /// </summary>
        public DrillDownQuery(Query query, ClientServiceResilientProxy client,
            DrillDownQueryChangedEvent drillDownExecuted, DrillDownHeaderChangedEvent drillDownHeaderChanged,            
            DrillDownErrorEvent drillDownError)
            : base(query, client, drillDownExecuted, drillDownHeaderChanged, drillDownError, null)
        {
        }

        /// <summary>
        /// The base call runs first so that Query is already replaced when the EDT list is rebuilt
        /// from its columns.
        /// </summary>
        public override void UpdateQuery(Query query)
        {
            base.UpdateQuery(query);
            UpdateEDTList();
        }
        
        private void UpdateEDTList()
        {
            EDTNames.Clear();
            foreach (Column column in Query.Columns)
            {
                // Only the first field of each column is examined.
                Field field = column.Fields[0];
                DataSource ds = Query.GetDataSource(field.DataSourceKey);
                Aot aot = AOTCache.GetAot(_client, Query.DataConnection.Name, ds.Name);
                AxField axField = aot.Fields[field.Name];
                string edtName;
                // Columns whose AOT field has no ExtendedDataType attribute are left out of the
                // list.
                if (axField.Attributes.TryGetValue("ExtendedDataType", out edtName))
                {
                    EDTColumnMap edtColumnMap = new EDTColumnMap()
                    {
                        ColumnName = field.Key,
                        EDTName = edtName
                    };
                    EDTNames.Add(edtColumnMap);
                }
                
            }
        }

        /// <summary>
        /// The header is the "Drill Down N" text assigned by the model.
        /// </summary>
        public override string GetName()
        {
            return Header;
        }

        /// <summary>
        /// The header is assigned by the model, so there is nothing to recompute here.
        /// </summary>
        public override void UpdateHeader()
        {
            //Do Nothing
        }
    }

    public class EDTDrillDownQuery : DrillDownQueryBase
    {
        public  string EDTName { get; set; }
        public string EDTValue { get; set; }

        public EDTDrillDownQuery(Query query, ClientServiceResilientProxy client,
            DrillDownQueryChangedEvent drillDownExecuted, DrillDownHeaderChangedEvent drillDownHeaderChanged,            
            DrillDownErrorEvent drillDownError, DrillDownQueryBase parent)
            : base(query, client, drillDownExecuted, drillDownHeaderChanged, drillDownError, parent)
        {
        }

        public override string GetName()
        {
            return EDTName;
        }

        public override void UpdateHeader()
        {            
            // EDT name "Name" with value "Value" gives "Name (Value)". The header event then
            // carries GetName, which returns the EDT name rather than this header.
            Header = EDTName + " (" + EDTValue + ")";
            NotifyHeaderModified();
        }

        /// <summary>
        /// Receives the clone made by RunQuery, so the value written here never reaches the stored
        /// Query.
        /// </summary>
        public override bool ResolveReferences(Query query)
        {
            //Override Reference to get EDT value
            foreach (DataSource ds in query.DataSources)
            {
                Aot aot = AOTCache.GetAot(_client, query.DataConnection.Name, ds.Name);

                
                // The break below stops the search after the first matching field, so only one
                // range field per data source is set. It also ends the loop right after a new
                // field is inserted into RangeFields.
                foreach (FieldString field in ds.RangeFields.Values)
                {
                    string edtName;
                    //RangeFields might not contain all EDT
                    if (aot.Fields[field.Name].Attributes.TryGetValue("ExtendedDataType", out edtName) && 
                        edtName.Equals(EDTName)
                        )
                    {
                        Field fieldString;
                        if (!ds.RangeFields.TryGetValue(field.Key, out fieldString))
                        {
                            // A field missing under its key is added as a new range field, and the
                            // data source is switched to a normal join.
                            fieldString = new FieldString(EDTValue, ds, field.Name);
                            ds.RangeFields[field.Key] = fieldString;
                            ds.JoinMode = DataSourceJoinMode.NormalJoin;                        
                        }
                        fieldString.Value = EDTValue;
                        // Removing RefersTo keeps the base resolution from replacing the EDT value
                        // with a parent's selected value.
                        fieldString.Attributes.Remove("RefersTo");                        
                        break;
                    }
                }
            }

            return base.ResolveReferences(query);
        }

        /// <summary>
        /// Does not run the query; it only marks the query for UpdateQueryResult and refreshes the
        /// header.
        /// </summary>
        public void SetEDTValue(string value)
        {
            // A null current value always counts as a change; otherwise, setting the same value
            // twice makes the second call a no-op.
            if (EDTValue == null || EDTValue != null && !EDTValue.Equals(value))
            {
                RequireQueryResultUpdate = true;
                EDTValue = value;
                UpdateHeader();
            }
        }
    }
}
