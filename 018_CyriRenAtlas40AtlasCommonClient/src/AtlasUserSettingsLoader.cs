/*
 * Reads user settings from a stream in either of two XML layouts and writes them in one. Load
 * first parses the whole stream into an XDocument. If the root is AtlasUserSettings with a Version
 * child, it rewinds the stream and hands it to DataContractSerializer; otherwise LoadAtlas40 walks
 * the tree by hand. That path starts from a default AtlasUserSettings and passes each section
 * element, together with the property's current value, to a sub-loader. Dictionaries in that
 * layout are item elements with key and value children, and with indexer assignment a repeated key
 * lets the last item win.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Client;
using System.IO;
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas40.AtlasCommonClient {
	public class AtlasUserSettingsLoader : AtlasSettingsLinqLoader {
        /// <summary>
        /// Casts -1 to QueryType; every LoadQueryType call in this class passes it as the third
        /// argument.
        /// </summary>
        private const QueryType UndefinedQueryType = (QueryType)(-1);

        /// <summary>
        /// Returns true only when the document root is named AtlasUserSettings and has a direct
        /// Version child. Any other root, or an AtlasUserSettings root without Version, selects the
        /// hand-written reader.
        /// </summary>
        private static bool IsAtlas50(XDocument doc)
        {
            XElement docElement;
            if ((docElement = doc.Element("AtlasUserSettings")) != null)
            {
                if (docElement.Element("Version") != null)
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Take a user setting stream and load it into a user settings object.
		/// Uses Linq-to-XML for parsing.
		/// </summary>
		/// <param name="stream">Stream containing the user setting file</param>
		/// <returns>User Settings object</returns>
		public static AtlasUserSettings Load(Stream stream) {
            AtlasUserSettings atlasUserSettings;
            // XDocument.Load reads the stream through to its end, so the later DataContract read
            // depends on the stream being seekable.
            XDocument doc = XDocument.Load(stream);
            if (IsAtlas50(doc))
            {
                atlasUserSettings = LoadAtlas50(stream);
            }
            else
            {
                atlasUserSettings = LoadAtlas40(doc);
            }

			return atlasUserSettings;
		}


        /// <summary>
        /// Writes the DataContract XML that LoadAtlas50 reads back; this method does not rewind or
        /// close the stream.
        /// </summary>
        public static void Save(AtlasUserSettings settings, Stream stream)
        {
            DataContractSerializer ser = new DataContractSerializer(typeof(AtlasUserSettings));
            ser.WriteObject(stream, settings);
        }

        private static AtlasUserSettings LoadAtlas50(Stream stream)
        {
            // Rewinds past what XDocument.Load consumed; a stream that cannot seek throws
            // NotSupportedException here.
            stream.Seek(0, SeekOrigin.Begin);
            DataContractSerializer ser = new DataContractSerializer(typeof(AtlasUserSettings));
            return (AtlasUserSettings)ser.ReadObject(stream);
        }

        private static AtlasUserSettings LoadAtlas40(XDocument doc)
        {
			// Starts from the constructor's defaults, and every sub-loader below gets the
			// property's current value and returns it as is when its element is missing.
			AtlasUserSettings settings = new AtlasUserSettings();

			XElement rootElement = doc.Element("AtlasUserSettings");
			// A root with any other name gives back the untouched defaults rather than an error.
			if (rootElement == null) return settings;


			settings.DataSource = LoadAtlasUserDataSource(rootElement.Element("DataSource"), settings.DataSource);
			settings.UploadDataSource = LoadAtlasUserDataSource(rootElement.Element("UploadDataSource"), settings.UploadDataSource);

			settings.TaskPaneSettings = LoadAtlasControlSettings(rootElement.Element("TaskPaneSettings"), settings.TaskPaneSettings);
			settings.NavigatorPaneSettings = LoadAtlasControlSettings(rootElement.Element("NavigatorPaneSettings"), settings.NavigatorPaneSettings);

            settings.ApplicationSettings = LoadApplicationSettings(rootElement.Element("ApplicationSettings"), settings.ApplicationSettings);
            settings.ReportSettings = LoadAtlasReportSettings(rootElement.Element("ReportSettings"), settings.ReportSettings);
            settings.GeneralSettings = LoadAtlasGeneralSettings(rootElement.Element("GeneralSettings"), settings.GeneralSettings);
            settings.Favourites = LoadAtlasUserFavourites(rootElement.Element("Favourites"), settings.Favourites);
            settings.EDTSettings = LoadAtlasUserEdtSettings(rootElement.Element("EDTSettings"), settings.EDTSettings);

			return settings;
		}

        /// <summary>
        /// Expects EDTSettings/EDTSettings/item elements whose key and value children wrap an
        /// AtlasUserEDTSettingsEntry. The key is the key element's own text, unlike the report and
        /// data-source maps, which read a nested string child.
        /// </summary>
        private static AtlasUserEDTSettings LoadAtlasUserEdtSettings (XElement node, AtlasUserEDTSettings settings)
        {
            AtlasUserEDTSettings currentSetting = settings;

            if (node == null) return currentSetting;

            // A missing section returns the incoming value, which may be null; when the section is
            // present, the result is never null.
            if (currentSetting == null)
            {
                currentSetting = new AtlasUserEDTSettings();
            }

            XElement edtNode = node.Element("EDTSettings");
            if (edtNode != null)
            {
                Dictionary<string, AtlasUserEDTSettingsEntry> dict = currentSetting.EDTSettings;
                if (dict == null) dict = new Dictionary<string,AtlasUserEDTSettingsEntry>();

                foreach (XElement item in edtNode.Elements("item"))
                {
                    XElement key = item.Element("key");
                    XElement value = item.Element("value");
                    if (key != null && value != null)
                    {
                        string dictKey = key.Value;
                        XElement edtEntryNode = value.Element("AtlasUserEDTSettingsEntry");
                        // Items whose value lacks an AtlasUserEDTSettingsEntry are skipped.
                        // EDTName is read with an empty-string fallback, and the drill-down query
                        // is null when DefaultDrillDownQuery is absent.
                        if (edtEntryNode != null)
                        {
                            string edtName = LoadString(edtEntryNode, "EDTName", "");
                            AtlasSavedQuery query = LoadAtlasSavedQuery(edtEntryNode.Element("DefaultDrillDownQuery"));
                            AtlasUserEDTSettingsEntry dictValue = new AtlasUserEDTSettingsEntry() { EDTName = edtName, DefaultDrillDownQuery = query };
                            // Indexer assignment, so a repeated key replaces the earlier entry
                            // instead of throwing.
                            dict[dictKey] = dictValue;
                        }
                    }
                }
            }

            return currentSetting;
        }


        /// <summary>
        /// Appends to the field-name and label lists rather than replacing them, reading the string
        /// child of each item under FieldNames and under Labels.
        /// </summary>
        private static AtlasUserFavourites LoadAtlasUserFavourites(XElement node, AtlasUserFavourites settings)
        {
            AtlasUserFavourites currentSetting = settings;

            if (node == null) return currentSetting;

            if (currentSetting == null)
            {
                currentSetting = new AtlasUserFavourites();
            }

            List<string> fieldNames = currentSetting.FieldNames;
            if (fieldNames == null) fieldNames = new List<string>();

            XElement fieldNamesNode = node.Element("FieldNames");
            if (fieldNamesNode != null)
            {
                XElement fieldNameNode;
                foreach(XElement element in fieldNamesNode.Elements("item"))
                {
                    fieldNameNode = element;
                    fieldNames.Add(LoadString(fieldNameNode, "string", null));
                }
            }

            List<string> labels = currentSetting.Labels;
            if (labels == null) labels = new List<string>();

            XElement labelsNode = node.Element("Labels");
            if (labelsNode != null)
            {
                XElement labelNode;
                foreach (XElement element in labelsNode.Elements("item"))
                {
                    labelNode = element;
                    labels.Add(LoadString(labelNode, "string", null));
                }
            }

            return currentSetting;
        }

        /// <summary>
        /// Reads four flat child elements of GeneralSettings, passing each property's current value
        /// as the third argument.
        /// </summary>
        private static AtlasGeneralSettings LoadAtlasGeneralSettings(XElement node, AtlasGeneralSettings settings)
        {
            AtlasGeneralSettings currentSetting = settings;

            if (node == null) return currentSetting;
            if (currentSetting == null)
            {
                currentSetting = new AtlasGeneralSettings();
            }

            //Methods for loading general settings
            currentSetting.LoggingEnabled = LoadBoolean(node, "LoggingEnabled", currentSetting.LoggingEnabled);
            currentSetting.LocalCustomEnabled = LoadBoolean(node, "LocalCustomEnabled", currentSetting.LocalCustomEnabled);
            currentSetting.SharedPath = LoadString(node, "SharedPath", currentSetting.SharedPath);
            currentSetting.LocalCustomPath = LoadString(node, "LocalCustomPath", currentSetting.LocalCustomPath);

            return currentSetting;
        }

        private static AtlasReportSettings LoadAtlasReportSettings(XElement node, AtlasReportSettings settings)
        {
            AtlasReportSettings currentSetting = settings;

            if (node == null) return currentSetting;

            if (currentSetting == null)
            {
                currentSetting = new AtlasReportSettings();
            }


            // Only DrillDownQueries is read. Keys come from key/string with an empty-string
            // fallback, and each value is the AtlasSavedQuery under value, or null if there is
            // none.
            XElement drillDownQueriesNode = node.Element("DrillDownQueries");
            if (drillDownQueriesNode != null)
            {
                Dictionary<string, AtlasSavedQuery> dict = currentSetting.DrillDownQueries;
                if (dict == null) dict = new Dictionary<string, AtlasSavedQuery>();

                foreach (XElement item in drillDownQueriesNode.Elements("item"))
                {
                    XElement key = item.Element("key");
                    XElement value = item.Element("value");
                    if (key != null && value != null)
                    {
                        string dictKey = LoadString(key, "string", "");
                        dict[dictKey] = LoadAtlasSavedQuery(value.Element("AtlasSavedQuery"));
                    }
                }
            }


            return currentSetting;
        }

        /// <summary>
        /// Maps host application type to its settings and creates the map only when the incoming
        /// one is null and the element exists.
        /// </summary>
        private static Dictionary<HostAppType, AtlasApplicationSettings> LoadApplicationSettings(XElement node, Dictionary<HostAppType, AtlasApplicationSettings> settings)
        {
            Dictionary<HostAppType, AtlasApplicationSettings> ret = settings;

            if (node == null) return ret;

            if (ret == null)
            {
                ret = new Dictionary<HostAppType, AtlasApplicationSettings>();
            }

            foreach (XElement item in node.Elements("item"))
            {
                    //Load keys into key and load value into value
                    XElement key = item.Element("key");
                    XElement value = item.Element("value");
                    if (key != null && value != null)
                    {
                        //HostAppType is the enum stored in the keys.
                        HostAppType enumKey= LoadHostAppType(key, "HostAppType");
                        // When the value has no AtlasApplicationSettings child, null is stored
                        // under the key, so readers of this map must allow null values.
                        AtlasApplicationSettings atlasApplicationSettings = null;
                        XElement atlasApplicationSettingsElement = value.Element("AtlasApplicationSettings");
                        if(atlasApplicationSettingsElement != null)
                        {
                            atlasApplicationSettings = new AtlasApplicationSettings();
                            // Only IsAutoCalculate is read; every other member keeps the value the
                            // AtlasApplicationSettings constructor gives it.
                            atlasApplicationSettings.IsAutoCalculate = LoadBoolean(atlasApplicationSettingsElement,"IsAutoCalculate", atlasApplicationSettings.IsAutoCalculate);
                        }
                        // Keys that fail to parse all become default(HostAppType), so such items
                        // overwrite one another and any real entry for that default member.
                        ret[enumKey] = atlasApplicationSettings; 
                }
            }

            return ret;
        }

		/// <summary>
		/// Returns default(HostAppType) when the node or the named child is missing, and
		/// Enum.TryParse also yields default on failure. This overload is case-sensitive, and a
		/// numeric string parses even when it names no member, e.g. "7" becomes (HostAppType)7.
		/// </summary>
		private static HostAppType LoadHostAppType(XElement node, string name) {
			HostAppType value = default(HostAppType);

			if (node == null) return value;

			XElement element = node.Element(name);
			if (element != null) {
				Enum.TryParse(element.Value, out value);
			}

			return value;
		}

        /// <summary>
        /// Reads width, docking side and large-icon count from flat children; LoadAtlas40 uses it
        /// for both the task pane and the navigator pane.
        /// </summary>
        private static AtlasControlSettings LoadAtlasControlSettings(XElement node, AtlasControlSettings settings)
        {
            AtlasControlSettings currentSetting = settings;

            if (node == null) return currentSetting;

            if (currentSetting == null)
            {
                currentSetting = new AtlasControlSettings();
            }

            currentSetting.Width = LoadInteger(node, "Width", currentSetting.Width);
            currentSetting.IsDockLeft = LoadBoolean(node, "IsDockLeft", currentSetting.IsDockLeft);
            currentSetting.LargeIconCount = LoadInteger(node, "LargeIconCount", currentSetting.LargeIconCount);

            return currentSetting;
        }

        /// <summary>
        /// First fills the scalar options from flat children. It then reads four nested sections in
        /// this order: MostRecent, DefaultSavedQueries, LastUsedSettings and DataSourceMRUs.
        /// </summary>
        private static AtlasUserDataSource LoadAtlasUserDataSource(XElement node, AtlasUserDataSource defaultSettings)
        {
            AtlasUserDataSource currentSettings = defaultSettings;

            if (node == null) return currentSettings;

            if (currentSettings == null)
            {
                currentSettings = new AtlasUserDataSource();
            }

            currentSettings.MostRecentLimit = LoadInteger(node, "MostRecentLimit", currentSettings.MostRecentLimit);
            currentSettings.ShowSystemNames = LoadBoolean(node, "ShowSystemNames", currentSettings.ShowSystemNames);
            currentSettings.ShowPrivateQueries = LoadBoolean(node, "ShowPrivateQueries", currentSettings.ShowPrivateQueries);
            currentSettings.ShowSharedQueries = LoadBoolean(node, "ShowSharedQueries", currentSettings.ShowSharedQueries );
            currentSettings.ShowCache = LoadBoolean(node, "ShowCache", currentSettings.ShowCache);
            currentSettings.IsShowAll = LoadBoolean(node, "IsShowAll", currentSettings.IsShowAll);
            currentSettings.LastSelectedGroup = LoadString(node, "LastSelectedGroup", currentSettings.LastSelectedGroup);
            currentSettings.DatasourceNameDefault = LoadString(node, "DatasourceNameDefault", currentSettings.DatasourceNameDefault);
            currentSettings.MaxLastUsedSettings = LoadInteger(node, "MaxLastUsedSettings", currentSettings.MaxLastUsedSettings);

			// Load Most Recent
			XElement mostRecentNode = node.Element("MostRecent");
			if (mostRecentNode != null) {
				Dictionary<QueryType, List<string>> mostRecent = currentSettings.MostRecent;
				if (mostRecent == null) mostRecent = new Dictionary<QueryType, List<string>>();

				foreach (var item in mostRecentNode.Elements("item")) {
					XElement key = item.Element("key");
					XElement value = item.Element("value");
					if (key != null && value != null) {
						QueryType queryType = LoadQueryType(key, "QueryType", UndefinedQueryType);
						// Each key gets a fresh list, so a repeated query type keeps only the
						// strings from its last item; a key lacking QueryType is read with
						// UndefinedQueryType as fallback.
						mostRecent[queryType] = new List<string>();
						XElement tempNode = value.Element("ArrayOfString");
						// A value with no ArrayOfString child still registers its query type, with
						// an empty list.
						if (tempNode != null) {
							foreach (var queryName in tempNode.Elements("string")) {
								mostRecent[queryType].Add(queryName.Value);
							}
						}
					}
				}
			}

            //Load Default Saved Queries
            XElement defaultSavedQueriesNode = node.Element("DefaultSavedQueries");
            if(defaultSavedQueriesNode != null)
            {
                Dictionary<QueryType, Dictionary<string, AtlasSavedQuery>> defaultSavedQueries = currentSettings.DefaultSavedQueries;
                if(defaultSavedQueries == null) defaultSavedQueries = new Dictionary<QueryType, Dictionary<string, AtlasSavedQuery>>();

                foreach (var item in defaultSavedQueriesNode.Elements("item"))
                {
                    XElement key = item.Element("key");
                    XElement value = item.Element("value");
                    // Items missing either key or value are skipped and create no entry.
                    if (key == null || value == null)
                        continue;
                    
                    QueryType queryType = LoadQueryType(key, "QueryType", UndefinedQueryType);
                    // The inner map is recreated for each item, so a repeated query type keeps
                    // only the last item's queries.
                    defaultSavedQueries[queryType] = new Dictionary<string, AtlasSavedQuery>();

                    XElement dictionaryNode = value.Element("dictionary");
                    if (dictionaryNode != null)
                    {
                        foreach(var queryItem in dictionaryNode.Elements("item"))
                        {
                            XElement queryKey = queryItem.Element("key");
                            XElement queryValue = queryItem.Element("value");
                            //Load keys into queryKey and values into queryValue
                            if (queryKey != null && queryValue != null)
                            {
                                string defaultQueryKey = LoadString(queryKey, "string", "");

                                XElement atlasSavedQueryElement = queryValue.Element("AtlasSavedQuery");

                                // The stored query is null when the value has no AtlasSavedQuery
                                // element.
                                defaultSavedQueries[queryType][defaultQueryKey] = LoadAtlasSavedQuery(atlasSavedQueryElement);
                            }
                        }
                    }
                }
            }

            //Load LastUsedSettings and set them into AddDataSourceMRU in AtlasUserSettings
            XElement lastUsedSettingNode = node.Element("LastUsedSettings");
            if (lastUsedSettingNode != null)
            {
                foreach(XElement lastUsedSetting in lastUsedSettingNode.Elements("string"))
                {
                    // Each string under LastUsedSettings is passed, in document order, to
                    // AddDataSourceMRU with the fixed first arguments "Original" and "localhost".
                    currentSettings.AddDataSourceMRU("Original","localhost", lastUsedSetting.Value);
                }
            }

            XElement dataSourceMRUNode = node.Element("DataSourceMRUs");
            if (dataSourceMRUNode != null)
            {
                Dictionary<string, List<string>> dataSourceMRU = currentSettings.DataSourceMRUs;
                if (dataSourceMRU == null) dataSourceMRU = new Dictionary<string, List<string>>();
                foreach (XElement item in dataSourceMRUNode.Elements("item"))
                {
                    XElement key = item.Element("key");
                    XElement value = item.Element("value");
                    if (key != null && value != null)
                    {
                        string dictKey = LoadString(key, "string", "");
                        XElement dictValue = value.Element("dictionary");
                        // Built fresh for each item: a value with no dictionary child stores an
                        // empty list, and a repeated key keeps the last list.
                        List<string> datasourceList = new List<string>();
                        if (dictValue != null)
                        {
                            // Here the strings sit directly under the value's dictionary element,
                            // not in item/key/value pairs as at the outer level.
                            foreach(var dict in dictValue.Elements("string"))
                            {
                                XElement setting = dict;
                                string list = setting.Value;
                                datasourceList.Add(list);
                            }
                        }
                        dataSourceMRU[dictKey] = datasourceList;
                    }
                }
            }
            


            return currentSettings;

        }

        /// <summary>
        /// Returns null for a null node. Otherwise it builds the query from the QueryName, IsShared
        /// and QueryType children, with "", false and UndefinedQueryType passed as fallbacks. Being
        /// protected, it can be reused by derived loaders.
        /// </summary>
        protected static AtlasSavedQuery LoadAtlasSavedQuery(XElement queryNode) {
			AtlasSavedQuery ret = null;

			if (queryNode != null) {
                string queryName = LoadString(queryNode, "QueryName", "");
                bool isShared = LoadBoolean(queryNode, "IsShared", false);
                QueryType queryType = LoadQueryType(queryNode, "QueryType", UndefinedQueryType);
                ret = new AtlasSavedQuery(queryName, isShared, queryType);
            }

			return ret;
		}


	}
}
