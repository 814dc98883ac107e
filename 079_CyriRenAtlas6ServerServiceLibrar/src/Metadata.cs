/*
 * Builds the metadata of one OLAP cube into the shared ServerCache: each measure group becomes a
 * cached Entity, its measures become measure fields, and the levels of each dimension linked to it
 * become fields and a field group on that entity. The constructor and both refresh paths run the
 * same three steps in the same order. Measure groups come first because ExtractMeasures and
 * ExtractDimensionRetrictions look entities up in the cache by group name. Dimensions come last.
 * EntityList and Entity serve callers from the cache under a lock on ServerCache.Instance, and
 * every other member shown throws NotImplementedException.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.Metadata;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.CommonServer;
using CyriRen.Atlas6.Contracts.Contract;
using Microsoft.AnalysisServices.AdomdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;


namespace CyriRen.Atlas6.ServerServiceLibrary.OLAP
{
    //Implementation of IMetadata for OLAP Metadata
    internal class Metadata : IMetadata
    {
        /// <summary>
        /// Used only for the first build in the constructor; the refresh paths take the connection
        /// from the caller's server session instead.
        /// </summary>
        AdomdConnection _connection; //connection to the OLAP data source
        private readonly OLAPService _service; //Service provider instance
        /// <summary>
        /// Kept so the refresh paths can find the same cube again on a session connection.
        /// </summary>
        string _cubeName; //Name of the target Cube

        public Metadata(AdomdConnection connection, string cubeName, OLAPService service)
        {
            _connection = connection;
            _cubeName = cubeName;
            var selCube = _connection.Cubes.Find(cubeName);
            _service = service;
            // Unlike the refresh paths, this first build runs without taking the lock on
            // ServerCache.Instance.
            ExtractMeasureGroups(connection, selCube);
            ExtractMeasures(selCube);
            ExtractDimensions(connection, selCube);
        }

        /// <summary>
        /// Collects the measures that have no MEASUREGROUP_NAME, then reads the measure group
        /// rowset for this catalog and cube. It creates and caches an Entity per group and copies
        /// every ungrouped measure into each group's fields. For example, two ungrouped measures
        /// and three groups give six fields, two per group, each carrying the DataSourceId and
        /// DataSourceKey of its own group.
        /// </summary>
        void ExtractMeasureGroups(AdomdConnection connection, CubeDef cubeDef)
        {
            var measures = new List<EntityField>();
            foreach (Measure measure in cubeDef.Measures)
            {
                // Only ungrouped measures are collected here; measures that name a group are
                // handled by ExtractMeasures.
                if (measure.Properties["MEASUREGROUP_NAME"].Value == null)
                {
                    EntityField fld = new EntityField();
                    fld.Attributes.Add("Name", measure.UniqueName);
                    fld.Attributes.Add("Label", measure.Name);
                    fld.Attributes.Add("HelpText", measure.Name);
                    // Type may be null when GetSupportedTypeName does not map the data type;
                    // unlike in ExtractMeasures, such a measure is still kept.
                    fld.Attributes.Add("Type", GetSupportedTypeName(measure));
                    fld.Attributes.Add("IsMeasureField", bool.TrueString);
                    measures.Add(fld);
                }
            }

            //measures not bound to a measure group should also be added
            //to a measure group.
            AdomdRestrictionCollection restrictions = new AdomdRestrictionCollection();
            restrictions.Add(new AdomdRestriction("CATALOG_NAME", cubeDef.ParentConnection.Database));
            restrictions.Add(new AdomdRestriction("CUBE_NAME", cubeDef.Name));
            DataSet ds = connection.GetSchemaDataSet("MDSCHEMA_MEASUREGROUPS", restrictions);

            // With no dataset, no table or no rows, nothing is created, so a cube without measure
            // groups gets no entities from this step.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                DataTable dtResult = ds.Tables[0];
                if (ds.Tables[0].Columns.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        if (dtResult.Columns.Contains("MEASUREGROUP_NAME") && row["MEASUREGROUP_NAME"] != null)
                        {
                            var entityName = row["MEASUREGROUP_NAME"].ToString();
                            // The entity is read back from the cache after being added, so the
                            // fields below attach to the instance the cache hands out.
                            CreateEntity(entityName);
                            var entity = ServerCache.Instance.GetEntity(entityName);
                            if (entity != null)
                            {
                                foreach (var measure in measures)
                                {
                                    // Each group gets its own field objects rather than sharing
                                    // the ones in measures; HelpText is not copied onto these
                                    // copies.
                                    EntityField fld = new EntityField();
                                    fld.Attributes.Add("Name", measure.Attributes["Name"]);
                                    fld.Attributes.Add("Label", measure.Attributes["Label"]);
                                    fld.Attributes.Add("Type", measure.Attributes["Type"]);
                                    fld.Attributes.Add("IsMeasureField", measure.Attributes["IsMeasureField"]);
                                    fld.Attributes.Add("DataSourceId", entity.Attributes["Name"]);
                                    fld.Attributes.Add("DataSourceKey", entity.Key);
                                    // Fields are keyed by the measure's unique name.
                                    entity.Fields.Add(fld.Attributes["Name"], fld);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Measure group entities use the group name as both Name and Label and are marked as
        /// composite data sources.
        /// </summary>
        static void CreateEntity(string measureGroupName)
        {
            Entity entity = new Entity();
            entity.Attributes.Add("Name", measureGroupName);
            entity.Attributes.Add("Label", measureGroupName);
            entity.DsType = DataSourceType.CompositeDataSource;
            ServerCache.Instance.AddEntity(measureGroupName, entity);
        }

        /// <summary>
        /// Attaches each measure that names a group to the cached entity of that name. This relies
        /// on ExtractMeasureGroups having cached the entities first. Measures whose group is not
        /// cached, or whose data type has no supported name, are skipped.
        /// </summary>
        void ExtractMeasures(CubeDef cubeDef)
        {
            foreach (Measure measure in cubeDef.Measures)
            {
                if (measure.Properties["MEASUREGROUP_NAME"].Value != null)
                {
                    string groupName = measure.Properties["MEASUREGROUP_NAME"].Value.ToString();
                    var entity = ServerCache.Instance.GetEntity(groupName);
                    // For an unsupported type the call here logs one error and returns null, so
                    // the measure is dropped; for a supported type it runs again below without
                    // logging.
                    if (entity != null && !string.IsNullOrEmpty(GetSupportedTypeName(measure)))
                    {
                        EntityField fld = new EntityField();
                        fld.Attributes.Add("Name", measure.UniqueName);
                        fld.Attributes.Add("Label", measure.Name);
                        fld.Attributes.Add("HelpText", measure.Name);
                        fld.Attributes.Add("Type", GetSupportedTypeName(measure));
                        fld.Attributes.Add("DataSourceId", entity.Attributes["Name"]);
                        fld.Attributes.Add("DataSourceKey", entity.Key);
                        fld.Attributes.Add("IsMeasureField", bool.TrueString);
                        entity.Fields.Add(fld.Attributes["Name"], fld);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the measure's DATA_TYPE code to a type name through the switch below. For any code
        /// not listed it writes an error to the event log and returns null. The unboxing cast needs
        /// the property value to be a boxed ushort; any other boxed type throws
        /// InvalidCastException.
        /// </summary>
        static string GetSupportedTypeName(Measure measure)
        {
            string typeName = null;

            //http://msdn.microsoft.com/en-us/library/cc239586.aspx
            var measureType = (ushort)measure.Properties["DATA_TYPE"].Value;
            switch (measureType)
            {
                case 2: //2=Short
                case 18: //18=UShort
                    typeName = "Integer"; //2 bytes
                    break;

                case 3: //3=Int
                case 19: //19=ULong
                case 20: //20=Long
                    typeName = "Int64"; //8bytes
                    break;

                case 4: //4=Decimal:Integer
                    typeName = "Integer"; //4 bytes, according to DT_DECIMAL docs
                    break;

                case 5: //5=Double
                case 6: //6=Currency
                case 12: //12=Variant
                    typeName = "Real";
                    break;

                case 7: //7=Date
                    typeName = "Date";
                    break;

                case 129: //129=BSTR
                    typeName = "String";
                    break;

                case 130: //130=Char, unsupported
                default:
                    AtlasEventLog.Write(string.Format("Unknown field type: {0} - {1}", measure.Name, measureType), EventLogEntryType.Error);
                    break;
            }

            // Still null for codes that reach the default branch, which callers treat as
            // unsupported.
            return typeName;
        }

        /// <summary>
        /// For every cached entity, queries the measure group dimensions rowset restricted to this
        /// catalog, cube and the entity's name. It collects the DIMENSION_UNIQUE_NAME values into a
        /// map from entity name to dimension unique names. Entities whose query returns no rows get
        /// no map entry.
        /// </summary>
        static Dictionary<string, IList<string>> ExtractDimensionRetrictions(AdomdConnection connection, CubeDef cubeDef)
        {
            var dimensionsMap = new Dictionary<string, IList<string>>();
            // Iterates the whole cache, so any entity present in it is queried, not only those
            // built from this cube.
            foreach (var entity in ServerCache.Instance.EntityList())
            {
                AdomdRestrictionCollection restrictions = new AdomdRestrictionCollection();
                restrictions.Add(new AdomdRestriction("CATALOG_NAME", cubeDef.ParentConnection.Database));
                restrictions.Add(new AdomdRestriction("CUBE_NAME", cubeDef.Name));
                restrictions.Add(new AdomdRestriction("MEASUREGROUP_NAME", entity.Attributes["Name"]));
                DataSet ds = connection.GetSchemaDataSet("MDSCHEMA_MEASUREGROUP_DIMENSIONS", restrictions);

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dtResult = ds.Tables[0];
                    if (ds.Tables[0].Columns.Count > 0)
                    {
                        IList<string> dimensions = new List<string>();
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            if (dtResult.Columns.Contains("DIMENSION_UNIQUE_NAME") && row["DIMENSION_UNIQUE_NAME"] != null)
                            {
                                dimensions.Add(row["DIMENSION_UNIQUE_NAME"].ToString());
                            }
                        }
                        dimensionsMap.Add(entity.Attributes["Name"], dimensions);
                    }
                }
            }

            return dimensionsMap;
        }

        //Extracts the dimensions
        void ExtractDimensions(AdomdConnection connection, CubeDef cubeDef)
        {
            // Dimensions are keyed by unique name so the lookup below can match the
            // DIMENSION_UNIQUE_NAME values from the rowset.
            var dims = new Dictionary<string, EntityFieldGroup>();
         
            //First extract dimensions and their attributes
            foreach (Dimension dimension in cubeDef.Dimensions)
            {
                var dim = new EntityFieldGroup();
                dim.Attributes.Add("Name", dimension.UniqueName);
                dim.Attributes.Add("Label", dimension.Name);
                dim.Fields = new Dictionary<string, EntityField>();
                dims.Add(dim.Attributes["Name"], dim);
                foreach (Hierarchy hierachy in dimension.Hierarchies)
                {
                    foreach (Level level in hierachy.Levels)
                    {
                        //for some reason if all is selected then it is added as
                        //a separate item as well, so remove it.
                        if (level.LevelType != LevelTypeEnum.All && hierachy.Levels.Count <= 2)
                        {
                            EntityField fld = new EntityField();
                            fld.Attributes.Add("Name", level.UniqueName);
                            // Label joins dimension and level names, for example a Year level in a
                            // Date dimension gives "Date.Year".
                            fld.Attributes.Add("Label", dimension.Name + "." + level.Name);
                            fld.Attributes.Add("IsMeasureField", bool.FalseString);
                            fld.Attributes.Add("HierarchyUniqueName", hierachy.UniqueName);
                            // Despite the attribute name, this stores the unique name of the
                            // level's parent hierarchy.
                            fld.Attributes.Add("ParentLevelUniqueName", level.ParentHierarchy.UniqueName);
                            dim.Fields.Add(fld.Attributes["Name"], fld);
                        }
                    }
                }
            }

            // Second phase: each measure group receives copies of the dimensions it is linked to.
            var entityDims = ExtractDimensionRetrictions(connection, cubeDef);
            foreach (var entityDim in entityDims)
            {
                var entityName = entityDim.Key;
                if (entityDim.Value != null)
                {
                    foreach (var dimension in entityDim.Value)
                    {
                        if (dims.ContainsKey(dimension))
                        {
                            var entity = ServerCache.Instance.GetEntity(entityName);
                            if (entity != null)
                            {
                                // Each entity gets its own group and field copies, so a dimension
                                // linked to two measure groups appears in both with each group's
                                // own DataSourceId and DataSourceKey.
                                var group = new EntityFieldGroup();
                                var dimensionName = dims[dimension].Attributes["Name"];
                                group.Attributes.Add("Name", dimensionName);
                                group.Attributes.Add("Label", dims[dimension].Attributes["Label"]);
                                group.Fields = new Dictionary<string, EntityField>();
                                entity.Groups.Add(dimensionName, group);

                                foreach (var dimField in dims[dimension].Fields.Values)
                                {
                                    var fld = new EntityField();
                                    var fieldName = dimField.Attributes["Name"];
                                    var fieldLabel = dimField.Attributes["Label"];
                                    fld.Attributes.Add("Name", fieldName);
                                    fld.Attributes.Add("Label", fieldLabel);
                                    fld.Attributes.Add("HelpText", fieldLabel);
                                    fld.Attributes.Add("ParentLevelUniqueName", dimField.Attributes["ParentLevelUniqueName"]);
                                    if (dimField.Attributes.ContainsKey("HierarchyLevel"))
                                    {
                                        fld.Attributes.Add("HierarchyLevel", dimField.Attributes["HierarchyLevel"]);
                                        fld.Attributes.Add("ParentHierarchy", dimField.Attributes["ParentHierarchy"]);
                                    }
                                    // Dimension level fields are always typed String, whatever the
                                    // member values are.
                                    fld.Attributes.Add("Type", "String");
                                    fld.Attributes.Add("DataSourceId", entity.Attributes["Name"]);
                                    fld.Attributes.Add("DataSourceKey", entity.Key);

                                    fld.Attributes.Add("IsMeasureField", dimField.Attributes["IsMeasureField"]);
                                    fld.Attributes.Add("HierarchyUniqueName", dimField.Attributes["HierarchyUniqueName"]);
                                    // The same field object goes into both the entity's flat field
                                    // list and the dimension group, so a change to one shows in
                                    // the other.
                                    entity.Fields.Add(fld.Attributes["Name"], fld);
                                    group.Fields.Add(fld.Attributes["Name"], fld);
                                }
                            }
                        }
                    }
                }
            }
        }

        //Entity retrieval method; returns the cached entity descriptors
        public List<Entity> EntityList(Guid sessionId, bool refresh)
        {
            // Rebuilds when a refresh is asked for or the cache returns null; otherwise the cached
            // list is returned as is. Unlike Entity, this path does not clear the cache before
            // rebuilding.
            if (refresh || ServerCache.Instance.EntityList() == null)
            {
                try
                {
                    // A session that is not an OLAPServerSession throws InvalidCastException here,
                    // which is logged and rethrown below.
                    var connection = ((OLAPServerSession)_service.GetServerSession(sessionId)).OLAPConnection;

                    // Rebuilt under the same lock as Entity, so two rebuilds do not run at once.
                    lock (ServerCache.Instance)
                    {
                        var selCube = connection.Cubes.Find(_cubeName);
                        ExtractMeasureGroups(connection, selCube);
                        ExtractMeasures(selCube);
                        ExtractDimensions(connection, selCube);
                    }
                }
                catch (Exception e)
                {
                    AtlasEventLog.Write(e);
                    // Rethrowing with throw keeps the original stack trace after logging.
                    throw;
                }
            }
            // The read takes the same lock as the rebuild, so it returns either before or after a
            // rebuild, not during one.
            lock (ServerCache.Instance)
            {
                return ServerCache.Instance.EntityList();
            }
        }

        //Not available for OLAP
        public List<Entity> EnumList(Guid sessionId)
        {
            // Enums have no OLAP counterpart, so callers get NotImplementedException.
            throw new NotImplementedException();
        }

        //Not available for OLAP
        public List<Entity> ExtendedDataTypesList(Guid sessionId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// With refresh, the whole cache is cleared and rebuilt from the cube before the lookup, so
        /// every cached entity is rebuilt, not only tableName. Without refresh it only reads the
        /// cache.
        /// </summary>
        public Entity Entity(Guid sessionId, string tableName, bool refresh)
        {
            if (refresh)
            {
                // The cache is cleared and rebuilt under the lock, and the read below takes the
                // same lock, so another caller here does not see a partly built cache.
                lock (ServerCache.Instance)
                {
                    // Clearing first means the rebuilt entities start with no fields or groups
                    // left from the earlier build.
                    ServerCache.Instance.ClearCache();
                    var connection = ((OLAPServerSession)_service.GetServerSession(sessionId)).OLAPConnection;

                    var selCube = connection.Cubes.Find(_cubeName);
                    ExtractMeasureGroups(connection, selCube);
                    ExtractMeasures(selCube);
                    ExtractDimensions(connection, selCube);
                }
            }
            lock (ServerCache.Instance)
            {
                // tableName is matched against cached entity names, which for this cube are
                // measure group names.
                return ServerCache.Instance.GetEntity(tableName);
            }
        }

        //Not available for OLAP
        public Entity Enum(Guid sessionId, int enumId)
        {
            throw new NotImplementedException();
        }

        //Not available for OLAP
        public Entity ExtendedDataType(Guid sessionId, int edtId)
        {
            throw new NotImplementedException();
        }

        //Not available for OLAP
        public Entity View(Guid sessionId, string viewName, bool refresh)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Like the other members the cube cannot back, MainTable throws NotImplementedException.
        /// </summary>
        public Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            throw new NotImplementedException();
        }

        //Not available for OLAP
        public int EnumNameToId(Guid sessionId, string enumName)
        {
            throw new NotImplementedException();
        }

        //Not available for OLAP
        public int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName)
        {
            throw new NotImplementedException();
        }

        //Not available for OLAP
        public int TypeNameToId(Guid sessionId, string typeName)
        {
            throw new NotImplementedException();
        }

        //Not available for OLAP
        public Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria)
        {
            // Label search has no OLAP counterpart and also throws.
            throw new NotImplementedException();
        }
    }
}
