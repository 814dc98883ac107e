/*
 * Serves table, enum and inherited-type descriptions as Aot metadata and runs report queries
 * against the database through the LLBLGen adapter. The constructor reads Config.xml from the
 * program folder for the label files, licensing server, connection string and project file
 * location. It then fills the enum and inherited-type caches from the deserialized project
 * properties. Table descriptions are built on demand from a generated entity plus its project
 * definition, and are cached under _cacheLock. QueryGet turns a query's primary data source and
 * its nested child data sources into one fetch with result fields, joins, filters, grouping and
 * sorting, then copies the rows into a QueryResult keyed by output field key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using System.ServiceModel.Configuration;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;
using CyriRen.Atlas40.AtlasCommon.Server;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas.CommonServer;
using CyriRen.Atlas.DBDesigner.MVM;
using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific;
using CyriRen.Atlas.DBGeneratedCode.EntityClasses;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using CyriRen.Atlas.DBGeneratedCode.RelationClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;
using ProjectProperties = CyriRen.Atlas.DBDesigner.MVM.Model.ProjectProperties;
using EnumDefinition = CyriRen.Atlas.DBDesigner.MVM.Model.EnumDefinition;
using EnumValueDefinition = CyriRen.Atlas.DBDesigner.MVM.Model.EnumValueDefinition;
using EntityDefinition = CyriRen.Atlas.DBDesigner.MVM.Model.EntityDefinition;
using EntityRelationship = CyriRen.Atlas.DBDesigner.MVM.Model.EntityRelationship;
using EntityDefinitionField = CyriRen.Atlas.DBDesigner.MVM.Model.Field;

namespace CyriRen.Atlas.DBServiceLibrary
{
    /// <summary>
    /// A single instance handles every call, and calls may run at the same time, so all fields are
    /// shared across requests. The enum and inherited-type dictionaries are written only by methods
    /// the constructor calls. The table and label caches can change later, so access to them goes
    /// through _cacheLock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AtlasDBService : ServerServiceBase
    {
        /// <summary>
        /// Looked up next to the entry assembly, not next to this library.
        /// </summary>
        private const string SERVER_CONFIG_FILENAME = "Config.xml";
        private const string LABELS_LOCATION_NODE = "LabelsLocation";
        private const string ATLAS_CONFIGURATION_NODE = "AtlasConfiguration";
        private const string LICENSE_SERVER_NODE = "LicensingServer";
        private const string LICENSE_SERVER_NAME_ATTRIBUTE = "name";
        private const string LICENSE_SERVER_PORT_ATTRIBUTE = "port";
        private const string CONNECTION_STRING_NODE = "ConnectionString";
        private const string PROJECT_LOCATION_NODE = "AtlasDBProj";

        /// <summary>
        /// Stays null when Config.xml has no ConnectionString element, and is passed unchanged to
        /// every DataAccessAdapter that QueryGet opens.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Combined with the folder of the executing assembly when the project file is loaded, so a
        /// relative value is resolved against this library's folder.
        /// </summary>
        private readonly string _projectLocation;
        /// <summary>
        /// Deserialized project file, loaded the first time it is needed. Because the constructor's
        /// ExtractEnums call loads it, later null checks normally just reuse it.
        /// </summary>
        private ProjectProperties _projectProperties;

        /// <summary>
        /// Cache of built table descriptions, with case-insensitive names, filled by the
        /// one-argument AotTable builder.
        /// </summary>
        private readonly Dictionary<string, Aot> _tables = new Dictionary<string, Aot>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Maps each converted table name to its EntityType member name. A table counts as known
        /// only if its name is a key here.
        /// </summary>
        private readonly Dictionary<string, string> _tableNameToEntityName = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Upper-cased language code mapped to label id and label text. GetLabelByLanguage adds an
        /// empty entry for each unknown language it is asked about.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _languageCodeToLabels = new Dictionary<string, Dictionary<string, string>>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Enum descriptions keyed by project enum id, with _enumNameToId giving the reverse lookup
        /// by name. Both maps use case-sensitive default comparers.
        /// </summary>
        private readonly Dictionary<int, Aot> _enums = new Dictionary<int, Aot>();
        private readonly Dictionary<string, int> _enumNameToId = new Dictionary<string, int>();
        /// <summary>
        /// Inherited-type descriptions keyed by id. AotTable reads them through
        /// _inheritedTypeNameToId when a field has no label of its own.
        /// </summary>
        private readonly Dictionary<int, Aot> _inheritedTypes = new Dictionary<int, Aot>();
        private readonly Dictionary<string, int> _inheritedTypeNameToId = new Dictionary<string, int>();
        // Guards the table and label caches, which concurrent requests read and fill.
        private readonly object _cacheLock = new object();

        #region Constructors

        /// <summary>
        /// Leaves the connection string, project location and every cache empty. No labels, enums
        /// or inherited types are loaded.
        /// </summary>
        public AtlasDBService()
        {

        }

        /// <summary>
        /// Order matters here: the table-name map and the config values, including
        /// _projectLocation, must be set before ExtractEnums and ExtractInheritedTypes read the
        /// project file.
        /// </summary>
        public AtlasDBService(string serviceName, string portNumber) : base(serviceName, portNumber)
        {
            foreach (string name in Enum.GetNames(typeof(EntityType)))
            {
                // Dictionary.Add throws if two entity names convert to the same table name,
                // ignoring case.
                _tableNameToEntityName.Add(AtlasDBUtility.ConvertToTableName(name), name);
            }

            string programFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var doc = XDocument.Load(Path.Combine(programFolder, SERVER_CONFIG_FILENAME));
            // |DataDirectory| in the connection string stands for the program's folder.
            if (AppDomain.CurrentDomain.GetData("DataDirectory") == null)
            {
                AppDomain.CurrentDomain.SetData("DataDirectory", programFolder);
            }
            XElement configDoc = doc.Element(ATLAS_CONFIGURATION_NODE);
            if (configDoc != null)
            {
                XElement labelsNode = configDoc.Element(LABELS_LOCATION_NODE);
                if (labelsNode != null)
                {
                    // A relative labels folder is taken from the program's folder.
                    var directoryInfo = new DirectoryInfo(Path.Combine(programFolder, labelsNode.Value));
                    // A labels folder that does not exist is skipped, and no languages are loaded.
                    if (directoryInfo.Exists)
                    {
                        // Each .ald file holds the labels for one language.
                        FileInfo[] fileInfos = directoryInfo.GetFiles("*.ald");
                        foreach (var fileInfo in fileInfos)
                        {
                            // The code is the part of the file name before the first dot, minus
                            // its first five characters, upper-cased. For example,
                            // "xxxxxen-au.ald" gives "xxxxxen-au", then "en-au", then "EN-AU". A
                            // first part shorter than five characters makes Substring throw.
                            string languageCode = fileInfo.Name.Split('.')[0].Substring(5).ToUpper();
                            var labelsDictionary = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
                            StreamReader file = new StreamReader(fileInfo.OpenRead());
                            string line = file.ReadLine();
                            while (line != null)
                            {
                                // Only lines starting with '@' are read. The id keeps the '@' and
                                // runs up to the first space; the text is everything after that
                                // space. A label line with no space makes IndexOf return -1, and
                                // Substring then throws.
                                if (line.StartsWith("@"))
                                {
                                    int separatorIndex = line.IndexOf(" ");
                                    string id = line.Substring(0, separatorIndex);
                                    string value = line.Substring(separatorIndex + 1);
                                    // If an id repeats within one file, the last line wins.
                                    labelsDictionary[id] = value;
                                }
                                line = file.ReadLine();
                            }
                            file.Close();

                            // If two files give the same language code, the later file replaces
                            // the earlier one's labels.
                            _languageCodeToLabels[languageCode] = labelsDictionary;
                        }
                    }
                }

                XElement licenseNode = configDoc.Element(LICENSE_SERVER_NODE);
                // Licensing settings are taken only when both the name and port attributes are
                // present and non-empty. Otherwise this constructor does not set
                // LicensingServerName or LicensingServerPort.
                if (licenseNode != null &&
                    licenseNode.Attribute(LICENSE_SERVER_NAME_ATTRIBUTE) != null &&
                    !string.IsNullOrEmpty(licenseNode.Attribute(LICENSE_SERVER_NAME_ATTRIBUTE).Value) &&
                    licenseNode.Attribute(LICENSE_SERVER_PORT_ATTRIBUTE) != null &&
                    !string.IsNullOrEmpty(licenseNode.Attribute(LICENSE_SERVER_PORT_ATTRIBUTE).Value))
                {
                    LicensingServerName = licenseNode.Attribute(LICENSE_SERVER_NAME_ATTRIBUTE).Value;
                    LicensingServerPort = licenseNode.Attribute(LICENSE_SERVER_PORT_ATTRIBUTE).Value;
                }

                XElement connectionStringNode = configDoc.Element(CONNECTION_STRING_NODE);
                if (connectionStringNode != null)
                {
                    _connectionString = connectionStringNode.Value;
                }

                XElement projectLocationNode = configDoc.Element(PROJECT_LOCATION_NODE);
                if (projectLocationNode != null)
                {
                    _projectLocation = projectLocationNode.Value;
                }
            }

            // ExtractEnums loads the project properties and ExtractInheritedTypes reuses them. If
            // no AtlasDBProj element was configured, _projectLocation is null and Path.Combine
            // throws an ArgumentNullException.
            ExtractEnums();
            ExtractInheritedTypes();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds one Aot per project enum. Each has Name, a Label that falls back to the name when
        /// the label text is empty, and a RawLabel that falls back to the name when the label id is
        /// empty. Each enum value becomes an AxField, keyed by name, whose EnumValue attribute
        /// holds the number as a string. A repeated enum id or name makes Dictionary.Add throw.
        /// </summary>
        private void ExtractEnums()
        {
            if (_projectProperties == null)
            {
                // The project file path is relative to this assembly's folder, unlike Config.xml,
                // which is found beside the entry assembly.
                _projectProperties = LoadProjectProperties(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _projectLocation));
            }

            foreach (EnumDefinition enumDefinition in _projectProperties.EnumDefinitionList)
            {
                var aot = new Aot() { Id = enumDefinition.Id };
                aot.Attributes["Name"] = enumDefinition.Name;
                aot.Attributes["Label"] = (enumDefinition.Label != null && !string.IsNullOrEmpty(enumDefinition.Label.LabelValue)) ? enumDefinition.Label.LabelValue : enumDefinition.Name;
                aot.Attributes["RawLabel"] = (enumDefinition.Label != null && !string.IsNullOrEmpty(enumDefinition.Label.LabelId)) ? enumDefinition.Label.LabelId : enumDefinition.Name;
                
                _enums.Add(aot.Id, aot);

                _enumNameToId.Add(aot.Attributes["Name"], aot.Id);

                foreach (EnumValueDefinition enumValueDefinition in enumDefinition.EnumValues)
                {
                    var aotField = new AxField();
                    aotField.Attributes["Name"] = enumValueDefinition.Name;
                    aotField.Attributes["Label"] = (enumValueDefinition.Label != null && !string.IsNullOrEmpty(enumValueDefinition.Label.LabelValue)) ? enumValueDefinition.Label.LabelValue : enumValueDefinition.Name;
                    aotField.Attributes["RawLabel"] = (enumValueDefinition.Label != null && !string.IsNullOrEmpty(enumValueDefinition.Label.LabelId)) ? enumValueDefinition.Label.LabelId : enumValueDefinition.Name;
                    aotField.Attributes["EnumValue"] = enumValueDefinition.EnumValue.ToString();
                    aot.Fields.Add(aotField.Attributes["Name"], aotField);
                }
            }
        }

        /// <summary>
        /// Unlike enums, Label and RawLabel stay null when the project gives no label text or id.
        /// AotTable relies on that null to decide whether to fall back to the field name.
        /// </summary>
        private void ExtractInheritedTypes()
        {
            if (_projectProperties == null)
            {
                _projectProperties = LoadProjectProperties(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _projectLocation));
            }

            foreach (var inheritedType in _projectProperties.InheritedTypeList)
            {
                var aot = new Aot() { Id = inheritedType.Id };
                aot.Attributes["Name"] = inheritedType.Name;
                aot.Attributes["Label"] = (inheritedType.Label != null && !string.IsNullOrEmpty(inheritedType.Label.LabelValue)) ? inheritedType.Label.LabelValue : null;
                aot.Attributes["RawLabel"] = (inheritedType.Label != null && !string.IsNullOrEmpty(inheritedType.Label.LabelId)) ? inheritedType.Label.LabelId : null;
                
                _inheritedTypes.Add(aot.Id, aot);

                _inheritedTypeNameToId.Add(aot.Attributes["Name"], aot.Id);
            }
        }

        /// <summary>
        /// Opens the file read-only with FileShare.None, so opening fails with an IOException while
        /// another handle has the file open. DataContractSerializer then rebuilds the whole
        /// ProjectProperties graph from the stream.
        /// </summary>
        private static ProjectProperties LoadProjectProperties(string filename)
        {
            var serializer = new DataContractSerializer(typeof(ProjectProperties));
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                return (ProjectProperties)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Replaces each password or pwd value, matched case-insensitively, up to the next
        /// semicolon. For example, "Server=s;Pwd = abc;" becomes "Server=s;Pwd=***;". The key keeps
        /// its original case, and any spaces before '=' are removed.
        /// </summary>
        private static string MaskConnectionStringSecrets(string connectionString)
        {
            return Regex.Replace(connectionString ?? string.Empty, @"(?i)(password|pwd)\s*=[^;]*", "$1=***");
        }
        #endregion

        #region Public Service Methods

        /// <summary>
        /// Lists one Aot per EntityType member, using the converted table name for both Name and
        /// Label. Project labels are not read and nothing is cached; the session id is not
        /// consulted.
        /// </summary>
        public override List<Aot> AotTableList(Guid sessionId)
        {
            var tableList = new List<Aot>();
            foreach (string name in Enum.GetNames(typeof(EntityType)))
            {
                string tableName = AtlasDBUtility.ConvertToTableName(name); 
                var aot = new Aot();
                aot.Attributes.Add("Name", tableName);
                aot.Attributes.Add("Label", tableName);
                tableList.Add(aot);
            }

            return tableList;
        }

        public override Aot AotTable(Guid sessionId, string tableName, bool refresh)
        {
            return AotTable(tableName, refresh);
        }

        /// <summary>
        /// Returns the cached description unless refresh is set or nothing is cached yet. In those
        /// cases it builds one for known tables, and returns null for unknown tables. The lock is
        /// held during the build, so concurrent builds are serialized. The builder's own lock on
        /// _cacheLock re-enters the same monitor on the same thread, which C# lock allows.
        /// </summary>
        private Aot AotTable(string tableName, bool refresh)
        {
            Aot aot = null;
            lock (_cacheLock)
            {
                if (_tables.ContainsKey(tableName) && !refresh)
                {
                    aot = _tables[tableName];
                }
                else if (_tableNameToEntityName.ContainsKey(tableName))
                {
                    aot = AotTable(tableName);
                }
            }

            return aot;
        }

        /// <summary>
        /// Calls that pass only a table name resolve to this builder, because C# prefers an
        /// applicable method declared in this class. QueryGet and AddChildDataSourceToQuery
        /// therefore rebuild the description and replace the cached entry each time they need it.
        /// An unknown name throws KeyNotFoundException at the first lookup.
        /// </summary>
        private Aot AotTable(string tableName)
        {
            Aot aotTable = null;

            string entityName = _tableNameToEntityName[tableName];
            var entityType = (EntityType)Enum.Parse(typeof(EntityType), entityName);
            // The entity instance supplies only the field list and the generated relations; no
            // data is read here.
            IEntity2 entity = GeneralEntityFactory.Create(entityType);
            if (_projectProperties == null)
            {
                _projectProperties = LoadProjectProperties(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), _projectLocation));
            }

            // The project entity is matched by table name, ignoring case. First throws
            // InvalidOperationException if no definition matches.
            EntityDefinition entityDefinition = _projectProperties.EntityDefinitionList.Where(ent => ent.Name.Equals(tableName, StringComparison.InvariantCultureIgnoreCase)).First();

            aotTable = new Aot();
            aotTable.Attributes.Add("Name", tableName);
            aotTable.Attributes.Add("Label", (entityDefinition.Label != null && !string.IsNullOrEmpty(entityDefinition.Label.LabelValue)) ? entityDefinition.Label.LabelValue : tableName);
            aotTable.Attributes.Add("RawLabel", (entityDefinition.Label != null && !string.IsNullOrEmpty(entityDefinition.Label.LabelId)) ? entityDefinition.Label.LabelId : tableName);
            aotTable.DsType = DataSourceType.Table;

            // i counts fields so that, when the project lists no default report fields, the first
            // five fields (i from 0 to 4) go into AutoReport.
            int i = 0;
            var allAxFields = new Dictionary<string, AxField>();
            
            foreach (EntityField2 entityField in entity.Fields)
            {
                // Field definitions are matched by exact, case-sensitive name. First throws if an
                // entity field has no definition in the project.
                EntityDefinitionField entityDefinitionField = entityDefinition.Fields.Where(entDefField => entDefField.Name.Equals(entityField.Name)).First();
                var axField = new AxField();
                axField.Attributes.Add("Name", entityField.Name);
                string labelValue = null;
                string labelName = null;
                // The field's own label is used only when both its text and its id are present.
                // Otherwise each part comes from the inherited type if that part is set there, and
                // any part still missing falls back to the field name. For example, if inherited
                // type Money has label text but no id, field Amount gets Money's text as Label and
                // "Amount" as RawLabel.
                if (entityDefinitionField.Label != null && 
                    !string.IsNullOrEmpty(entityDefinitionField.Label.LabelValue) &&
                    !string.IsNullOrEmpty(entityDefinitionField.Label.LabelId))
                {
                    labelValue = entityDefinitionField.Label.LabelValue;
                    labelName = entityDefinitionField.Label.LabelId;
                }
                else if (!string.IsNullOrEmpty(entityDefinitionField.InheritedType) && 
                         _inheritedTypeNameToId.ContainsKey(entityDefinitionField.InheritedType))
                {
                    int inheritedTypeId = _inheritedTypeNameToId[entityDefinitionField.InheritedType];
                    Aot inheritedTypeAot = _inheritedTypes[inheritedTypeId];
                    if (inheritedTypeAot.Attributes["Label"] != null)
                    {
                        labelValue = inheritedTypeAot.Attributes["Label"];
                    }

                    if (inheritedTypeAot.Attributes["RawLabel"] != null)
                    {
                        labelName = inheritedTypeAot.Attributes["RawLabel"];
                    }
                }

                if (labelValue == null)
                {
                    labelValue = entityField.Name;
                }
                if (labelName == null)
                {
                    labelName = entityField.Name;
                }

                axField.Attributes.Add("Label", labelValue);
                axField.Attributes.Add("RawLabel", labelName);
                // Help text and raw help text are always the field name.
                axField.Attributes.Add("HelpText", entityField.Name);
                axField.Attributes.Add("RawHelpText", entityField.Name);

                // An int field becomes Enum only when its definition names an enum that
                // ExtractEnums loaded; otherwise it becomes Integer. A decimal maps to Real and
                // DateTime maps to DateTime. Any other CLR type, such as long or bool, falls to
                // String.
                if (entityField.DataType == typeof(int))
                {
                    if (!string.IsNullOrEmpty(entityDefinitionField.EnumType) && _enumNameToId.ContainsKey(entityDefinitionField.EnumType))
                    {
                        axField.Attributes.Add("Type", "Enum");
                        axField.Attributes.Add("EnumType", entityDefinitionField.EnumType);
                    }
                    else
                    {
                        axField.Attributes.Add("Type", "Integer");
                    }
                }
                else if (entityField.DataType == typeof(decimal))
                {
                    axField.Attributes.Add("Type", "Real");
                }
                else if (entityField.DataType == typeof(DateTime))
                {
                    axField.Attributes.Add("Type", "DateTime");
                }
                else
                {
                    axField.Attributes.Add("Type", "String");
                }

                axField.Attributes.Add("DataSourceId", aotTable.Attributes["Name"]);
                axField.Attributes.Add("DataSourceKey", aotTable.Key);

                aotTable.Fields.Add(axField.Attributes["Name"], axField);

                // With no default report fields defined, AutoReport gets the first five fields in
                // entity order. Otherwise it gets those whose names appear in the defaults, still
                // in entity field order, not in the order the defaults are listed.
                if (entityDefinition.DefaultReportFields == null ||
                    entityDefinition.DefaultReportFields.Count == 0)
                {
                    if (i < 5)
                    {
                        allAxFields.Add(axField.Attributes["Name"], axField);
                    }
                }
                else
                {
                    if (entityDefinition.DefaultReportFields.Where(defaultField => defaultField.Name.Equals(entityDefinitionField.Name)).Count() > 0)
                    {
                        allAxFields.Add(axField.Attributes["Name"], axField);
                    }
                }

                i++;
            }

            // Generated relations give the navigation name and the table on the other end. When
            // this entity is on the primary-key side, that table comes from the foreign-key side's
            // first field, and otherwise from the primary-key side's. The last six characters of
            // the containing object name are removed; a shorter name makes Remove throw.
            foreach (IEntityRelation entityRelation in entity.GetAllRelations())
            {
                var aotRelation = new AxRelation();
                aotRelation.Attributes.Add("Name", entityRelation.MappedFieldName);
                string table = entityRelation.StartEntityIsPkSide ? entityRelation.GetFKEntityFieldCore(0).ContainingObjectName : entityRelation.GetPKEntityFieldCore(0).ContainingObjectName;
                aotRelation.Attributes.Add("Table", table.Remove(table.Length - 6));
                aotTable.Relations.Add(aotRelation);
            }
            // Project-defined relations are flagged DynamicRelation. AddChildDataSourceToQuery
            // falls back to them when no generated navigation has the requested name.
            foreach (EntityRelationship entityRelationship in entityDefinition.EntityRelationships)
            {
                var aotRelation = new AxRelation() { DynamicRelation = true };
                aotRelation.Attributes.Add("Name", entityRelationship.Name);
                aotRelation.Attributes.Add("Table", entityRelationship.End);
                aotTable.Relations.Add(aotRelation);
                aotRelation.FieldRelationships = new List<FieldRelationship>();
                foreach (var fieldRelationship in entityRelationship.FieldRelationships)
                {
                    var fieldRelation = new FieldRelationship();
                    // A primary-key field takes priority over a constant value, so a mapping that
                    // has both keeps only the field. The foreign-key field is copied on its own,
                    // separately from that choice.
                    if (!string.IsNullOrEmpty(fieldRelationship.PkField))
                    {
                        fieldRelation.PkField = fieldRelationship.PkField;
                    }
                    else if (!string.IsNullOrEmpty(fieldRelationship.Value))
                    {
                        fieldRelation.Value = fieldRelationship.Value;
                    }
                    if (!string.IsNullOrEmpty(fieldRelationship.FkField))
                    {
                        fieldRelation.FkField = fieldRelationship.FkField;
                    }
                    aotRelation.FieldRelationships.Add(fieldRelation);
                }
            }
            var axGroup = new AxGroup();
            axGroup.Attributes.Add("Name", "AutoReport");
            axGroup.Attributes.Add("Label", "AutoReport");
            // The group gets its own dictionary, copied from the selected fields.
            axGroup.Fields = new Dictionary<string, AxField>(allAxFields);
            aotTable.Groups.Add("AutoReport", axGroup);
            
            // Stored last, so a refresh or rebuild replaces the earlier description in one step.
            lock (_cacheLock)
            {
                _tables[tableName] = aotTable;
            }

            return aotTable;
        }
        
        public override Aot AotEnum(Guid sessionId, int enumId)
        {
            // Unknown ids throw KeyNotFoundException. The cached Aot instance itself is returned.
            return _enums[enumId];
        }

        /// <summary>
        /// Views are not supported by this data platform; the result is always null.
        /// </summary>
        public override Aot AotView(Guid sessionId, string viewName, bool refresh)
        {
            return null;
        }

        /// <summary>
        /// Main-table lookups always return null here.
        /// </summary>
        public override Aot AotMainTable(Guid sessionId, string tableName, string fieldName)
        {
            return null;
        }

        public int EnumNameToId(Guid sessionId, string enumName)
        {
            // Case-sensitive lookup; an unknown enum name throws KeyNotFoundException.
            return _enumNameToId[enumName];
        }

        /// <summary>
        /// Runs the query and reads only the first row. It takes the first calculated column,
        /// strips its spaces and splits it on + - * /. Each operand must be an output field name of
        /// the primary data source, and operators are applied strictly left to right with no
        /// precedence. For example, "A+B*C" with A=2, B=3 and C=4 gives (2+3)*4 = 20.
        /// </summary>
        public override double Balance(Guid sessionId, Query query)
        {
            double balance;
            QueryResult queryResult = QueryGet(sessionId, query);
            queryResult.InitReader();
            queryResult.Read();
            // Find returns null when the query has no calculated column, and then reading
            // Calculation throws.
            string calculation = query.Columns.Find(col => col.ColumnType == ColumnType.CalculatedField).Calculation.Replace(" ", string.Empty);
            var regex = new Regex(@"[-+*/]");
            string[] values = regex.Split(calculation);
            if (values.Length > 1)
            {
                MatchCollection matches = regex.Matches(calculation);
                var operators = matches.Cast<Match>().Select(m => m.Value).ToList();
                // Maps output field name to output field key. ToDictionary throws if two output
                // fields share a name.
                var valueOutputField = query.PrimaryDataSource.OutputFields.ToDictionary(dict => dict.Value.Name, dict => dict.Key);
                // Values are parsed from their string form with double.Parse, which uses the
                // current culture's number format.
                balance = double.Parse(queryResult.GetStringValue(query.PrimaryDataSource.OutputFields[valueOutputField[values[0]]].Key));
                for (int i = 1; i < values.Length; ++i)
                {
                    double nextValue = double.Parse(queryResult.GetStringValue(query.PrimaryDataSource.OutputFields[valueOutputField[values[i]]].Key));
                    switch (operators[i - 1])
                    {
                        case "+":
                            balance += nextValue;
                            break;
                        case "-":
                            balance -= nextValue;
                            break;
                        case "*":
                            balance *= nextValue;
                            break;
                        case "/":
                            balance /= nextValue;
                            break;
                    }
                }
            }
            else
            {
                // A formula with no operator is not looked up by name; the primary data source's
                // first output field is used instead.
                balance = double.Parse(queryResult.GetStringValue(query.PrimaryDataSource.OutputFieldKey0));
            }

            return balance;
        }

        /// <summary>
        /// Registers the new session while holding SessionsLock. With server-based licensing, an
        /// earlier session with the same client session id is logged off first, and the event log
        /// entry shows the connection string with its password masked. The new license session is
        /// then recorded under the client session id.
        /// </summary>
        public override Session Logon(string machineUserName, string userName, string domain, bool isNamedUser, string password, Guid clientSessionId)
        {
            var serverSession = new ServerSession(machineUserName, userName, domain, clientSessionId);

            lock (SessionsLock)
            {
                Sessions[serverSession.Id] = serverSession;

                if (IsServerBasedLicensing())
                {
                    if (SessionsByClientSessionId.ContainsKey(serverSession.ClientSessionId))
                    {
                        AtlasEventLog.Write(
                            string.Format("Server session contains duplicate users. Logging {0} off from {1}.",
                                          userName,
                                          MaskConnectionStringSecrets(_connectionString)),
                            EventLogEntryType.Information);

                        Logoff(SessionsByClientSessionId[serverSession.ClientSessionId].ServerSessionId);
                    }

                    SessionsByClientSessionId.Add(serverSession.ClientSessionId, serverSession.GenerateLicenseSession());
                }
            }

            // The client session is built with the calling thread's culture.
            return serverSession.GenerateClientSession(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Returns the identifier itself when no text is found. Languages match case-insensitively.
        /// An unknown language is cached with an empty dictionary, so every later lookup for it
        /// also returns identifiers. Only the dictionary lookup is done under the lock; the label
        /// read happens after it is released.
        /// </summary>
        public override string GetLabelByLanguage(Guid sessionId, string labelIdentifier, string language)
        {
            Dictionary<string, string> labelsDictionary;
            string label = labelIdentifier;
            lock (_cacheLock)
            {
                if (_languageCodeToLabels.ContainsKey(language))
                {
                    labelsDictionary = _languageCodeToLabels[language];
                }
                else
                {
                    labelsDictionary = new Dictionary<string, string>();
                    _languageCodeToLabels.Add(language, labelsDictionary);
                }
            }

            if (labelsDictionary.ContainsKey(labelIdentifier))
            {
                label = labelsDictionary[labelIdentifier];
            }

            return label;
        }

        public override Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language)
        {
            var labelsDict = new Dictionary<string, string>();

            // A null or empty language falls back to the same EN-AU code that
            // GetDefaultLanguageCode returns.
            if (string.IsNullOrEmpty(language))
            {
                language = "EN-AU";
            }

            // Where is evaluated lazily, so ContainsKey sees ids added in earlier iterations.
            // Repeated ids are therefore skipped rather than making Add throw, and empty or null
            // ids are dropped. A null list throws.
            foreach (string id in labelIdentifier.Where(id => (!string.IsNullOrEmpty(id) && !labelsDict.ContainsKey(id))))
            {
                labelsDict.Add(id, GetLabelByLanguage(sessionId, id, language));
            }

            return labelsDict;
        }

        public override string GetDefaultLanguageCode(Guid sessionId)
        {
            return "EN-AU";
        }

        public override string CompanyDefaultGet(Guid sessionId)
        {
            return "TEST";
        }

        /// <summary>
        /// Builds a result only when the primary data source names a known table; any other name
        /// returns an empty QueryResult. Each data source key and field key gets an alias from
        /// MachineInfo.GenerateHash. keyToAlias is shared with the child recursion, so each key
        /// keeps one alias throughout the query.
        /// </summary>
        public override QueryResult QueryGet(Guid sessionId, Query query)
        {
            DataSource dataSource = query.PrimaryDataSource;
            QueryResult queryResult = new QueryResultImpl(query);

            if (_tableNameToEntityName.ContainsKey(dataSource.Name))
            {
                string entityName = _tableNameToEntityName[dataSource.Name];
                var entityType = (EntityType)Enum.Parse(typeof(EntityType), entityName);
                IEntity2 entity = GeneralEntityFactory.Create(entityType);

                Dictionary<string, string> keyToAlias = new Dictionary<string, string>();
                if (!keyToAlias.ContainsKey(dataSource.Key))
                {
                    keyToAlias.Add(dataSource.Key, MachineInfo.GenerateHash(dataSource.Key));
                }
                string alias = keyToAlias[dataSource.Key];

                var fieldKeyToEntityField = new Dictionary<string, IEntityField2>();
                // Capacity equals this source's output fields plus all descendants' fields. For
                // example, three primary fields, two child fields and one grandchild field give 3
                // + 3 = 6.
                var fields = new ResultsetFields(dataSource.OutputFields.Count + OutputFieldsCount(dataSource));
                IGroupByCollection groupByClause = null;
                bool aggregation = query.hasAggregation();
                // With any aggregation, every output field that is not aggregated is added to the
                // group-by clause.
                if (aggregation)
                {
                    groupByClause = new GroupByCollection();
                }

                foreach (FieldOutputField fieldOutputField in dataSource.OutputFields.Values)
                {
                    IEntityField2 entityField = entity.Fields[fieldOutputField.Name];

                    if (!keyToAlias.ContainsKey(fieldOutputField.Key))
                    {
                        keyToAlias.Add(fieldOutputField.Key, MachineInfo.GenerateHash(fieldOutputField.Key));
                    }
                    string alias2 = keyToAlias[fieldOutputField.Key];

                    AggregateFunction aggregateFunction = AtlasDBUtility.ConvertToAggregateFunction(fieldOutputField.Aggregation);
                    if (aggregateFunction != AggregateFunction.None)
                    {
                        // The field's index is its insertion position in fieldKeyToEntityField.
                        // The row copy at the end reads DataRow columns by that same position.
                        fields.DefineField(entityField, fieldKeyToEntityField.Count, alias2, alias, aggregateFunction);
                    }
                    else
                    {
                        fields.DefineField(entityField, fieldKeyToEntityField.Count, alias2, alias);
                        if (aggregation)
                        {
                            groupByClause.Add(entityField);
                        }
                    }

                    // Adding a repeated output field key throws, because Dictionary.Add does not
                    // accept duplicates.
                    fieldKeyToEntityField.Add(fieldOutputField.Key, entityField);
                }

                var filter = new RelationPredicateBucket();
                // Applies the primary data source's filters under its alias, using the table's
                // field types and the enum maps to read the filter values.
                AtlasDBUtility.AddFilterPredicateExpression(dataSource, filter, entity, alias, AotTable(dataSource.Name), _enums, _enumNameToId);

                // Child fields are appended after the primary fields, so column positions keep
                // following insertion order.
                AddChildDataSourceToQuery(entity, entityType, fields, filter, dataSource, fieldKeyToEntityField, aggregation, groupByClause, keyToAlias);

                var sortClauses = new SortExpression();

                // Sorts only on field columns whose first field has a sort order and belongs to
                // this query. Sort clauses follow the order of OutputColumns.
                foreach (var column in query.OutputColumns.Where(column => column.ColumnType == ColumnType.AXField && 
                                                                           column.Fields.Count > 0 &&
                                                                           ((Field)column.Fields[0]).SortOrder != SortOrder.NoOrder &&
                                                                           fieldKeyToEntityField.ContainsKey(((Field)column.Fields[0]).Key)))
                {
                    var outputField = (FieldOutputField)column.Fields[0];
                    if (outputField.SortOrder == SortOrder.Ascending)
                    {
                        sortClauses.Add((EntityField2)fieldKeyToEntityField[((Field)column.Fields[0]).Key] | SortOperator.Ascending);
                    }
                    else
                    {
                        sortClauses.Add((EntityField2)fieldKeyToEntityField[((Field)column.Fields[0]).Key] | SortOperator.Descending);
                    }
                }
                // A new adapter is opened for each query and disposed when the fetch is done.
                using (var adapter = new DataAccessAdapter(_connectionString))
                {
                    var dt = new DataTable();
                    // A row limit of 0 fetches all rows, and allowDuplicates set to true leaves
                    // out DISTINCT. A null group-by clause means no GROUP BY.
                    adapter.FetchTypedList(fields, dt, filter, 0, sortClauses, true, groupByClause);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Next starts a new result row before its values are added.
                        queryResult.Next();
                        int i = 0;
                        // Column i is paired with the i-th key of fieldKeyToEntityField, which
                        // matches the index each field was defined at.
                        foreach (var key in fieldKeyToEntityField.Keys)
                        {
                            object value = dr[i];
                            if (value.Equals(DBNull.Value))
                            {
                                // Database nulls are passed to the result as plain null.
                                value = null;
                            }
                            queryResult.Add(key, value);
                            ++i;
                        }
                    }
                }
            }

            return queryResult;
        }

        /// <summary>
        /// Counts the output fields of every descendant, but not dataSource's own.
        /// </summary>
        private static int OutputFieldsCount(DataSource dataSource)
        {
            return dataSource.ChildDataSources.Values.Sum(childDataSource => childDataSource.OutputFields.Count + OutputFieldsCount(childDataSource));
        }

        /// <summary>
        /// Walks child data sources depth-first. Each child is left-joined to its parent, either by
        /// the generated relation whose mapped name equals the child's ParentFieldName or by the
        /// project relation of that name. Then the child's fields, filters and own children are
        /// added. A grandchild's fields therefore come before the next sibling's.
        /// </summary>
        private void AddChildDataSourceToQuery(IEntity2 parentEntity,
                                               EntityType parentEntityType,
                                               ResultsetFields fields,
                                               RelationPredicateBucket filter,
                                               DataSource parentDataSource, 
                                               Dictionary<string, IEntityField2> fieldKeyToEntityField,
                                               bool aggregation,
                                               IGroupByCollection groupByClause,
                                               Dictionary<string, string> keyToAlias)
        {
            // Navigation properties
            var entityRelations = parentEntity.GetAllRelations().ToDictionary(entityRelation => entityRelation.MappedFieldName);

            // The parent's alias must already exist; QueryGet or the previous recursion level adds
            // it.
            string parentDataSourceAlias = keyToAlias[parentDataSource.Key];

            foreach (DataSource childDataSource in parentDataSource.ChildDataSources.Values)
            {
                if (!keyToAlias.ContainsKey(childDataSource.Key))
                {
                    keyToAlias.Add(childDataSource.Key, MachineInfo.GenerateHash(childDataSource.Key));
                }
                string childDataSourceAlias = keyToAlias[childDataSource.Key];
                // A child table that is not known throws KeyNotFoundException.
                string tableEntityName = _tableNameToEntityName[childDataSource.Name];
                var entityType = (EntityType)Enum.Parse(typeof(EntityType), tableEntityName);
                IEntity2 entity = GeneralEntityFactory.Create(entityType);

                string navigationName = childDataSource.ParentFieldName;

                if (entityRelations.ContainsKey(navigationName))
                {
                    // Each side gets its own alias, so the same table can be joined more than once
                    // in one query.
                    filter.Relations.Add(entityRelations[navigationName], parentDataSourceAlias, childDataSourceAlias, JoinHint.Left);
                }
                else
                {
                    List<AxRelation> relations = AotTable(parentDataSource.Name).Relations;
                    // First throws when no dynamic relation with the navigation name exists on the
                    // parent table.
                    AxRelation relation = relations.Where(e => e.DynamicRelation && e.Attributes["Name"] == navigationName).First();
                    IPredicateExpression joinPredicateExpression = new PredicateExpression();
                    foreach (var fieldRelationship in relation.FieldRelationships)
                    {
                        IPredicate joinPredicate;
                        // Case 1: pk - constant, fk exists
                        // Case 2: pk - constant or field, fk doesn't exist
                        // Case 3: pk doesn't exist, fk - constant or filed 
                        if (!string.IsNullOrEmpty(fieldRelationship.PkField))
                        {
                            // SetObjectAlias ties the primary-key field to the parent's alias in
                            // the join condition.
                            var entityField = (EntityField2)parentEntity.Fields[fieldRelationship.PkField].SetObjectAlias(parentDataSourceAlias);     // Case 1 and 2

                            if (!string.IsNullOrEmpty(fieldRelationship.FkField))    // Case 1
                            {
                                // LLBLGen overloads == on fields to build a comparison predicate,
                                // not to test equality here.
                                joinPredicate = (entityField == entity.Fields[fieldRelationship.FkField].SetObjectAlias(childDataSourceAlias));
                            }
                            else                                                     // Case 2
                            {
                                // The constant is converted using the Type attribute of the parent
                                // table's field.
                                joinPredicate = AtlasDBUtility.ConstructJoinPredicateWithValueType(entityField, AotTable(parentDataSource.Name).Fields[fieldRelationship.PkField].Attributes["Type"], fieldRelationship.Value);   
                            }
                        }
                        else                                                         // Case 3
                        {
                            // Case 3 requires FkField to be set; the constant is typed by the
                            // child table's field.
                            EntityField2 entityField = entity.Fields[fieldRelationship.FkField].SetObjectAlias(childDataSourceAlias);
                            joinPredicate = AtlasDBUtility.ConstructJoinPredicateWithValueType(entityField, AotTable(childDataSource.Name).Fields[fieldRelationship.FkField].Attributes["Type"], fieldRelationship.Value);   
                        }
                        // All field mappings of one relation are combined with AND into a single
                        // join condition.
                        joinPredicateExpression.AddWithAnd(joinPredicate);
                    }
                    filter.Relations.Add(new DynamicRelation(parentEntityType, JoinHint.Left, entityType, parentDataSourceAlias, childDataSourceAlias, joinPredicateExpression));
                }
                
                foreach (FieldOutputField fieldOutputField in childDataSource.OutputFields.Values)
                {
                    IEntityField2 entityField = entity.Fields[fieldOutputField.Name];

                    if (!keyToAlias.ContainsKey(fieldOutputField.Key))
                    {
                        keyToAlias.Add(fieldOutputField.Key, MachineInfo.GenerateHash(fieldOutputField.Key));
                    }
                    string alias2 = keyToAlias[fieldOutputField.Key];

                    AggregateFunction aggregateFunction = AtlasDBUtility.ConvertToAggregateFunction(fieldOutputField.Aggregation);
                    if (aggregateFunction != AggregateFunction.None)
                    {
                        // Child field indices continue after the fields already defined, and the
                        // child's alias is used as the object alias.
                        fields.DefineField(entityField, fieldKeyToEntityField.Count, alias2, childDataSourceAlias, aggregateFunction);
                    }
                    else
                    {
                        fields.DefineField(entityField, fieldKeyToEntityField.Count, alias2, childDataSourceAlias);
                        if (aggregation)
                        {
                            groupByClause.Add(entityField);
                        }
                    }

                    fieldKeyToEntityField.Add(fieldOutputField.Key, entityField);
                }

                // The child's filters use the child's alias, so they apply to this join and not to
                // another copy of the same table.
                AtlasDBUtility.AddFilterPredicateExpression(childDataSource, filter, entity, childDataSourceAlias, AotTable(childDataSource.Name), _enums, _enumNameToId);

                AddChildDataSourceToQuery(entity, entityType, fields, filter, childDataSource, fieldKeyToEntityField, aggregation, groupByClause, keyToAlias);
            }
        }

        public override QueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            // Returns an empty result for any data area.
            return new QueryResultImpl(new QueryImpl());
        }

        public override DataPlatform GetDataPlatform()
        {
            return DataPlatform.AtlasDB;
        }

        #endregion
    }
}
