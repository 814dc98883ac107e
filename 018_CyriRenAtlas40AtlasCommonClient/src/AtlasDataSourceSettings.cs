/*
 * Reads and writes an XML settings file holding a list of data source entries and a list of group
 * definitions. LoadOrCreate loads the file and hands the root element to LoadNode. LoadNode passes
 * each DataSource element to DataSourceEntry.LoadNode, which reads its groups and saved queries
 * through DataSourceGroup and the saved-query helpers. Save runs the same tree in reverse through
 * the CreateNode methods. When the file holds no group definitions, they are rebuilt from the
 * groups attached to each entry. The current connection and location are static, so every instance
 * shares them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    /// <summary>
    /// Each instance owns its DataSources and Groups lists. The lists are readonly fields exposed
    /// directly, so callers add and remove items in place rather than replacing them.
    /// </summary>
    public class AtlasDataSourceSettings
    {
        #region Static Members
        private const string RootNode = "AtlasDataSourceSettings";
        private const string DataSourcesNode = "DataSources";
        private const string DataSourceNode = "DataSource";
        private const string GroupsNode = "Groups";
        private const string GroupNode = "Group";

        /// <summary>
        /// Order matters because later values are built from earlier ones. SettingsFileTitle
        /// "DataSource" plus Extension "AtlasDataSources" gives "DataSource.AtlasDataSources", and
        /// combining that with the directory gives "c:\Atlas\Settings\DataSource.AtlasDataSources".
        /// </summary>
        static AtlasDataSourceSettings()
        {
            Extension = "AtlasDataSources";
            SettingsFileTitle = DataSourceNode;
            DefaultSaveDirectory = @"c:\Atlas\Settings\";
            SettingsFileName = Path.ChangeExtension(SettingsFileTitle, Extension);
            DefaultSavePath = Path.Combine(DefaultSaveDirectory, SettingsFileName);
            _currentDataConnection = string.Empty;
            CurrentDataSourceLocation = null;
        }

        /// <summary>
        /// These public fields are set only here. Reassigning one later does not recompute
        /// SettingsFileName or DefaultSavePath.
        /// </summary>
        public static string Extension;
        public static string SettingsFileTitle;
        public static string DefaultSaveDirectory;
        public static string SettingsFileName;
        public static string DefaultSavePath;
        # endregion

        #region Data Source Properties

        private static string _currentDataConnection;

        /// <summary>
        /// This value is static and shared by all instances. Neither Save nor LoadOrCreate reads or
        /// writes it.
        /// </summary>
        public static string CurrentDataConnection
        {
            get { return _currentDataConnection; }
            set { _currentDataConnection = value; }
        }

        public static string CurrentDataSourceLocation { get; set; }

        #endregion

        #region Groups Properties
        private readonly List<AtlasGroupId> _groups = new List<AtlasGroupId>();

        public List<AtlasGroupId> Groups
        {
            get { return _groups; }
        }
        #endregion

        /// <summary>
        /// Caches is neither written by Save nor read by LoadNode, and it stays null until a caller
        /// assigns it.
        /// </summary>
        public Dictionary<AtlasCommon.Type.DataSource, AtlasCommon.Type.Query> Caches { get; set; }

        #region DataSources Properties
        private readonly List<DataSourceEntry> _dataSources = new List<DataSourceEntry>();

        public List<DataSourceEntry> DataSources
        {
            get { return _dataSources; }
        }

        #endregion

        /// <summary>
        /// Collects each distinct group Id across all entries, then asks every entry for its value
        /// under that Id. An entry without the Id contributes string.Empty. For example, entries A
        /// {Region=East}, B {Region=West} and C {} produce group Region with sub-groups East, West
        /// and "". Results are appended to _groups without clearing it first.
        /// </summary>
        private void BuildGroupsFromDataSources()
        {
            var groupNames = DataSources.SelectMany(ds => ds.Groups).Select(group => group.Id).Distinct();
            foreach (var groupName in groupNames)
            {
                var subGroups = DataSources.Select(ds => ds.GetSubGroup(groupName)).Distinct();
                var group = new AtlasGroupId {Id = groupName};
                group.SubGroups.AddRange(subGroups);
                _groups.Add(group);
            }
        }

        /// <summary>
        /// Overwrites any file at path. Exceptions from XDocument.Save, such as a missing
        /// directory, are not caught here.
        /// </summary>
        public void Save(string path)
        {
            var doc = new XDocument(
                    CreateNode());
            doc.Save(path);
        }

        /// <summary>
        /// Never returns null. An empty path, a missing file or a root element with another name
        /// yields empty settings. Any exception while loading, such as malformed XML, a non-numeric
        /// Id or an IsShared value other than true/false, is logged and also yields empty settings.
        /// Defaults such as DefaultSavePath are not applied here, so callers must pass the path.
        /// </summary>
        public static AtlasDataSourceSettings LoadOrCreate(string path)
        {
            var settings = new AtlasDataSourceSettings();
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    var doc = XDocument.Load(path);
                    var root = doc.Element(RootNode);
                    if (root != null)
                    {
                        settings = LoadNode(root);
                    }
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(string.Format("Failed to load datasource settings file: {0} ({1})", path, e.Message));
                // A partially built result is discarded, and the ?? below replaces it with a fresh
                // empty instance.
                settings = null;                
            }

            return settings ?? new AtlasDataSourceSettings();
        }

        #region helper functions
        /// <summary>
        /// Each entry caches its DataSource object, so repeated calls return the same objects.
        /// Building one fails if an entry's Type is not a DataSourceType name.
        /// </summary>
        public List<AtlasCommon.Type.DataSource> GetDataSources()
        {
            return DataSources.Select(ds => ds.Datasource).ToList();
        }

        public void AddDataSource(AtlasCommon.Type.DataSource dataSource)
        {
            // The type is stored as its enum name so that DataSourceEntry.Datasource can parse it
            // back. Duplicate names are not checked. The new entry starts with no groups or
            // default queries, and a fresh DataSource object is created on first access instead of
            // reusing this one.
            DataSources.Add(new DataSourceEntry(dataSource.Name, dataSource.Label, dataSource.DataSourceType.ToString(), dataSource.Id));
        }

        public void RemoveDataSource(AtlasCommon.Type.DataSource dataSource)
        {
            // Matches on Name only and removes just the first match. With no match, Find returns
            // null and Remove(null) leaves the list unchanged.
            var dataSourceToRemove = DataSources.Find(ds => ds.Name.Equals(dataSource.Name));
            DataSources.Remove(dataSourceToRemove);
        }
       
        /// <summary>
        /// Keys are each entry's sub-group value under groupBy, and entries lacking that group fall
        /// under the empty-string key. For example, "Region" with A East, B West and C unset gives
        /// {"East":[A], "West":[B], "":[C]}. Each list keeps DataSources order.
        /// </summary>
        public Dictionary<string, List<AtlasCommon.Type.DataSource>> GroupDataSources(string groupBy)
        {
            var dataSourceGroups = from ds in DataSources
                                   group ds by ds.GetSubGroup(groupBy);

            var dataSources = new Dictionary<string, List<AtlasCommon.Type.DataSource>>();
            foreach (var dataSourceGroup in dataSourceGroups)
            {
                var groupName = dataSourceGroup.Key;
                dataSources[groupName] = dataSourceGroup.Select(group => group.Datasource).ToList();
            }

            return dataSources;
        }

        public DataSourceEntry GetDataSourceEntry(string dataSourceName)
        {
            // Treats null and empty names as equal. Returns the first match, or null when none
            // matches.
            return DataSources.Find(ds => (ds.Name ?? string.Empty).Equals(dataSourceName ?? string.Empty));
        }

        public AtlasGroupId GetGroupDefinition(string groupBy)
        {
            // A null groupBy is compared as an empty string. Returns null when no group definition
            // has that Id.
            return Groups.Find(group => group.Id.Equals(groupBy ?? string.Empty));
        }
        #endregion

        /// <summary>
        /// Uses the same element names that LoadNode reads back. Groups built by
        /// BuildGroupsFromDataSources are written out too, so the next load uses them as stored
        /// instead of rebuilding them.
        /// </summary>
        private XElement CreateNode()
        {
            var node = new XElement(RootNode,
                   new XElement(DataSourcesNode, DataSources.Select(ds => ds.CreateNode(DataSourceNode))),
                   new XElement(GroupsNode, Groups.Select(group => group.CreateNode(GroupNode)))
                 );
            return node;
        }

        /// <summary>
        /// Elements whose LoadNode returns null are skipped, so an incomplete DataSource or Group
        /// is dropped rather than failing the whole load.
        /// </summary>
        private static AtlasDataSourceSettings LoadNode(XElement root)
        {
            AtlasDataSourceSettings settings = new AtlasDataSourceSettings();

            var dataSourcesNode = root.Element(DataSourcesNode);
            if (dataSourcesNode != null)
            {
                foreach (var dataSourceNode in dataSourcesNode.Elements(DataSourceNode).ToList())
                {
                    var entry = DataSourceEntry.LoadNode(dataSourceNode);
                    if (entry != null) settings.DataSources.Add(entry);
                }
            }

            var groupsNode = root.Element(GroupsNode);
            if (groupsNode != null)
            {
                var groupNodes = groupsNode.Elements(GroupNode).ToList();
                if (groupNodes.Count > 0)
                {
                    foreach (var gn in groupNodes)
                    {
                        var group = AtlasGroupId.LoadNode(gn);
                        if (group != null) settings.Groups.Add(group);
                    }
                }
            }

            // Rebuilding must follow the data source loop because it reads the loaded entries. It
            // runs whenever no group survived loading, including when the Groups element is
            // missing or empty.
            if (settings.Groups.Count == 0)
            {
                settings.BuildGroupsFromDataSources();
            }

            return settings;
        }

    }

    /// <summary>
    /// One saved data source: its name, label, type name and numeric id, its group memberships,
    /// default saved queries keyed by QueryType, and an optional drill-down query.
    /// </summary>
    public class DataSourceEntry
    {
        private const string AtlasSavedQueryQueryNameNode = "QueryName";
        private const string AtlasSavedQueryQueryTypeNode = "QueryType";
        private const string AtlasSavedQueryIsSharedNode = "IsShared";
        private const string GroupsNode = "Groups";
        private const string GroupNode = "Group";
        private const string DefaultQueriesNode = "DefaultQueries";
        private const string AtlasSavedQueryNode = "AtlasSavedQuery";
        private const string ItemNode = "item";
        private const string ItemKeyNode = "key";
        private const string ItemKeyQueryTypeNode = "QueryType";
        private const string ItemValueNode = "value";
        private const string DefaultDrillDownNode = "DefaultDrillDown";
        private const string NameNode = "Name";
        private const string LabelNode = "Label";
        private const string TypeNode = "Type";
        private const string IdNode = "Id";

        //cache the datasource so we don't recreate it everytime someone requests the object
        private AtlasCommon.Type.DataSource _dataSource;

        #region Public Properties
        public string Name { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
        public int Id { get; set; }
        #endregion

        #region Public Collection Properties

        private readonly List<DataSourceGroup> _groups = new List<DataSourceGroup>();

        private readonly Dictionary<QueryType, AtlasSavedQuery> _defaultQueries =
            new Dictionary<QueryType, AtlasSavedQuery>();

        public DataSourceEntry() { }

        public DataSourceEntry(string name, string label, string type, int id)
        {
            Name = name;
            Label = label;
            Type = type;
            Id = id;
        }

        public List<DataSourceGroup> Groups
        {
            get { return _groups; }
        }

        /// <summary>
        /// Returns the Group value of the first membership whose Id matches, with null and empty
        /// treated as equal. Returns string.Empty when there is no match, and grouping code uses
        /// that as a key.
        /// </summary>
        public string GetSubGroup(string groupId)
        {
            var group = (from g in Groups
                         where (g.Id ?? string.Empty).Equals(groupId ?? string.Empty)
                         select g).FirstOrDefault();
            return group != null ? group.Group : string.Empty;
        }

        public AtlasCommon.Type.DataSource Datasource
        {
            get
            {
                // Built on first access and then cached, so later changes to Name, Label, Type or
                // Id are not reflected. Enum.Parse throws when Type is not a DataSourceType name.
                return _dataSource ?? (_dataSource = new AtlasCommon.Type.DataSource((DataSourceType)Enum.Parse(typeof(DataSourceType), Type), Name, Label, Id));
            }
        }

        public Dictionary<QueryType, AtlasSavedQuery> DefaultQueries
        {
            get { return _defaultQueries; }
        }

        public AtlasSavedQuery DefaultDrillDownQuery { get; set; }

        /// <summary>
        /// Returns null when no default is stored for queryType.
        /// </summary>
        public AtlasSavedQuery GetDefaultQuery(QueryType queryType)
        {
            AtlasSavedQuery query;
            DefaultQueries.TryGetValue(queryType, out query);
            return query;
        }
        #endregion

        #region Node Functions
        /// <summary>
        /// Only Name is required. Label defaults to empty, Type to SalesAnalytics and Id to 0.
        /// int.Parse throws on a non-numeric Id, and LoadOrCreate turns that into empty settings
        /// for the whole file.
        /// </summary>
        public static DataSourceEntry LoadNode(XElement node)
        {
            if (node == null) return null;

            var nameNode = node.Element(NameNode);
            var labelNode = node.Element(LabelNode);
            var typeNode = node.Element(TypeNode);
            var idNode = node.Element(IdNode);

            if (nameNode == null) return null;

            string name = nameNode.Value;
            string label = labelNode != null ? labelNode.Value : string.Empty;
            string type = typeNode != null ? typeNode.Value : DataSourceType.SalesAnalytics.ToString();
            int id = idNode != null ? int.Parse(idNode.Value) : 0;

            DataSourceEntry entry = new DataSourceEntry(name, label, type, id);

            var groupsNode = node.Element(GroupsNode);
            if (groupsNode != null)
            {
                foreach (XElement groupNode in groupsNode.Elements(GroupNode))
                {
                    var dsGroup = DataSourceGroup.LoadNode(groupNode);
                    if (dsGroup != null) entry.Groups.Add(dsGroup);
                }
            }

            var defaultQueriesNode = node.Element(DefaultQueriesNode);
            if (defaultQueriesNode != null)
            {
                foreach (var itemNode in defaultQueriesNode.Elements(ItemNode))
                {
                    var itemKeyNode = itemNode.Element(ItemKeyNode);
                    var itemValueNode = itemNode.Element(ItemValueNode);

                    // Expected shape: item/key/QueryType and item/value/AtlasSavedQuery. An
                    // incomplete saved query is still stored as a null value, and a repeated key
                    // overwrites the earlier item.
                    if (itemKeyNode != null && itemValueNode != null)
                    {
                        var queryType = LoadNodeQueryType(itemKeyNode.Element(AtlasSavedQueryQueryTypeNode));
                        var query = LoadNodeAtlasSavedQuery(itemValueNode.Element(AtlasSavedQueryNode));

                        // Items whose key does not parse as a QueryType are skipped.
                        if (queryType != null)
                        {
                            entry.DefaultQueries[queryType.Value] = query;
                        }
                    }
                }
            }

            var drillDownNode = node.Element(DefaultDrillDownNode);
            if (drillDownNode != null)
                entry.DefaultDrillDownQuery = LoadNodeAtlasSavedQuery(drillDownNode);

            return entry;
        }

        /// <summary>
        /// Label is omitted when null or empty, because XElement ignores null content. Default
        /// queries with null values produce no item, and the drill-down element appears only when
        /// set. The Groups and DefaultQueries elements are always written, even when empty.
        /// </summary>
        public XElement CreateNode(string nodeName)
        {

            var groupsNode = new XElement(GroupsNode, Groups.Select(group => group.CreateNode(GroupNode)));

            var defaultQueriesNode = new XElement(DefaultQueriesNode);
            foreach (var defaultQuery in DefaultQueries)
            {
                var queryType = defaultQuery.Key;
                var query = defaultQuery.Value;

                var savedQueryNode = CreateAtlasSavedQueryNode(query, AtlasSavedQueryNode);

                if (savedQueryNode != null)
                {
                    XElement queryNode = new XElement(ItemNode,
                                                      new XElement(ItemKeyNode,
                                                                   new XElement(AtlasSavedQueryQueryTypeNode,
                                                                                queryType)),
                                                      new XElement(ItemValueNode,
                                                                   savedQueryNode)
                                              );
                    defaultQueriesNode.Add(queryNode);
                }
            }

            XElement drillDownNode = null;
            if (DefaultDrillDownQuery != null)
            {
                drillDownNode = CreateAtlasSavedQueryNode(DefaultDrillDownQuery, DefaultDrillDownNode);
            }

            var node = new XElement(nodeName,
                   new XElement(NameNode, Name),
                   !string.IsNullOrEmpty(Label) ? new XElement(LabelNode, Label) : null,
                   new XElement(TypeNode, Type),
                   new XElement(IdNode, Id),
                   groupsNode,
                   defaultQueriesNode,
                   drillDownNode
               );
            return node;
        }

        /// <summary>
        /// Returning null lets callers pass the result straight into an XElement, which ignores
        /// null content. The enum is written as its name, and IsShared as "true" or "false", which
        /// bool.Parse reads back.
        /// </summary>
        private static XElement CreateAtlasSavedQueryNode(AtlasSavedQuery query, string nodeName)
        {
            if (query != null)
            {
                return new XElement(nodeName,
                                              new XElement(AtlasSavedQueryQueryNameNode, query.QueryName),
                                              new XElement(AtlasSavedQueryQueryTypeNode, query.QueryType),
                                              new XElement(AtlasSavedQueryIsSharedNode, query.IsShared)
                             );
            }
            
            return null;
        }

        /// <summary>
        /// Needs all three children and a parsable QueryType, and returns null otherwise.
        /// bool.Parse throws on IsShared text other than true/false, and that exception is not
        /// caught here.
        /// </summary>
        public static AtlasSavedQuery LoadNodeAtlasSavedQuery(XElement node)
        {
            if (node != null)
            {
                var queryNameNode = node.Element(AtlasSavedQueryQueryNameNode);
                var queryIsSharedNode = node.Element(AtlasSavedQueryIsSharedNode);
                var queryTypeNode = node.Element(AtlasSavedQueryQueryTypeNode);

                if (queryNameNode != null && queryIsSharedNode != null && queryTypeNode != null)
                {
                    var queryType = LoadNodeQueryType(queryTypeNode);

                    if (queryType != null)
                    {
                        return new AtlasSavedQuery(queryNameNode.Value, bool.Parse(queryIsSharedNode.Value), queryType.Value);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for a missing node. Parse failures are logged and return null instead of
        /// throwing. Enum.Parse also accepts a numeric string, even one matching no named value.
        /// </summary>
        public static QueryType? LoadNodeQueryType(XElement node)
        {
            QueryType? queryType;

            if (node == null)
                return null;

            try
            {
                queryType = (QueryType)(Enum.Parse(typeof(QueryType), node.Value));
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(string.Format("Failed to parse node QueryType: {0}\r\n{1}", e.Message, node), e);
                queryType = null;
            }

            return queryType;
        }



        #endregion

    }

    /// <summary>
    /// Records which sub-group value an entry holds for a group id. It is stored as an Id element
    /// carrying an Id attribute, plus an optional Value element.
    /// </summary>
    public class DataSourceGroup
    {
        private const string IdNode = "Id";
        private const string IdAttributeNode = "Id";
        private const string SubGroupNode = "Value";

        public string Id { get; set; }

        public string Group { get; set; }

        public DataSourceGroup(string id, string subGroupName)
        {
            Id = id;
            Group = subGroupName;
        }

        /// <summary>
        /// The id comes from the Id attribute, not the element text, unlike AtlasGroupId. A missing
        /// element or attribute returns null, and a missing Value gives an empty Group.
        /// </summary>
        public static DataSourceGroup LoadNode(XElement node)
        {
            var idNode = node.Element(IdNode);
            if (idNode != null)
            {
                var idAttribute = idNode.Attribute(IdAttributeNode);
                if (idAttribute != null)
                {
                    var valueNode = node.Element(SubGroupNode);
                    return new DataSourceGroup(idAttribute.Value, valueNode == null ? string.Empty : valueNode.Value);
                }
            }

            return null;
        }

        /// <summary>
        /// An empty or null Group writes no Value element, so a null Group reloads as an empty
        /// string.
        /// </summary>
        public XElement CreateNode(string nodeName)
        {
            var node = new XElement(nodeName,
                   new XElement(IdNode, new XAttribute(IdAttributeNode, Id)),
                   string.IsNullOrEmpty(Group) ? null : new XElement(SubGroupNode, Group)
                   );
            return node;
        }
    }

    /// <summary>
    /// A group definition: an id and the list of sub-group values available under it.
    /// </summary>
    public class AtlasGroupId
    {
        private const string IdNode = "Id";
        private const string SubGroupsNode = "SubGroups";
        private const string SubGroupNode = "Value";
        public string Id { get; set; }

        private readonly List<string> _subGroups = new List<string>();
        public List<string> SubGroups
        {
            get { return _subGroups; }
        }

        /// <summary>
        /// Id is read from element text. A missing Id element returns null, and a missing SubGroups
        /// element leaves the list empty.
        /// </summary>
        public static AtlasGroupId LoadNode(XElement node)
        {
            var idNode = node.Element(IdNode);
            if (idNode != null)
            {
                var group = new AtlasGroupId {Id = idNode.Value};

                var subGroupsNode = node.Element(SubGroupsNode);
                if (subGroupsNode != null)
                {
                    foreach (var sg in subGroupsNode.Elements(SubGroupNode))
                    {
                        group.SubGroups.Add(sg.Value);
                    }
                }

                return group;
            }

            return null;
        }

        /// <summary>
        /// The SubGroups element is always written, even with no values, and LoadNode reads it back
        /// as an empty list.
        /// </summary>
        public XElement CreateNode(string nodeName)
        {
            var node = new XElement(nodeName,
                   new XElement(IdNode, Id),
                   new XElement(SubGroupsNode, SubGroups.Select(subGroup => new XElement(SubGroupNode, subGroup)))
                   );
            return node;
        }
    }

}
