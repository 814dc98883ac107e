/*
 * Reads user connection configurations from a stream in either of two XML layouts and writes them
 * back in the newer one. Load parses the stream once into an XDocument to detect the layout: a
 * Version child under the AtlasUserConfigurations root selects the DataContract layout, which is
 * re-read from the start of the stream. Otherwise the older layout is walked element by element
 * with the inherited LoadString and LoadBoolean helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace CyriRen.Atlas40.AtlasCommon.Client
{
    public class AtlasUserConfigurationsLoader : AtlasSettingsLinqLoader
    {
        /// <summary>
        /// Checks only whether a Version element is present, not its value.
        /// </summary>
        private static bool IsAtlas50(XDocument doc)
        {
            var el = doc.Element("AtlasUserConfigurations");
            if (el != null)
            {
                if (el.Element("Version") != null)
                {
                    return true;
                }
            }
            return false;
        }

        public static AtlasUserConfigurations Load(Stream stream)
        {
            XDocument node = XDocument.Load(stream);
            if (IsAtlas50(node))
            {
                // XDocument.Load has already consumed the stream and LoadSettings50 rewinds it, so
                // the stream must be seekable.
                return LoadSettings50(stream);
            }
            return LoadSettings40(node);
        }

        private static AtlasUserConfigurations LoadSettings50(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            var serializer = new DataContractSerializer(typeof(AtlasUserConfigurations));
            return (AtlasUserConfigurations)serializer.ReadObject(stream);
        }

        public static void Save(Stream stream, AtlasUserConfigurations config)
        {
            // Writes from position zero; the serializer emits the Version member, so files written
            // here are detected as the newer layout on the next Load.
            stream.Seek(0, SeekOrigin.Begin);
            var serializer = new DataContractSerializer(typeof(AtlasUserConfigurations));
            serializer.WriteObject(stream, config);
        }

        private static AtlasUserConfigurations LoadSettings40(XDocument doc)
        {
            // A missing or differently named root gives null here, and the result is then an empty
            // configuration list.
            XElement node = doc.Element("AtlasUserConfigurations");
            var configurations = new AtlasUserConfigurations();
            configurations.AtlasUserConfigs = LoadAtlasUserConfigs(node, configurations.AtlasUserConfigs);
            return configurations;
        }

        private static List<AtlasUserConfig> LoadAtlasUserConfigs(XElement node, List<AtlasUserConfig> defaultValue)
        {
            var value = defaultValue;
            if (node == null) return value;

			XElement atlasUserConfigsNode = node.Element("AtlasUserConfigs");
			if (atlasUserConfigsNode != null)
			{
				// The default passed in is the list the constructor already created, so entries
				// are appended to it rather than replacing it.
				value = value ?? new List<AtlasUserConfig>();
				foreach (XElement subNode in atlasUserConfigsNode.Elements("AtlasUserConfig"))
				{
					var atlasUserConfig = LoadAtlasUserConfig(subNode);
					value.Add(atlasUserConfig);
				}
			}

            return value;
        }

        private static AtlasUserConfig LoadAtlasUserConfig(XElement node)
        {
            AtlasUserConfig value = null;

            if (node != null)
            {
                value = new AtlasUserConfig();
                value.Title = LoadString(node, "Title", value.Title);

                var connectionsNode = node.Element("DataConnections");
                // Files with no DataConnections wrapper keep the connection fields directly on
                // AtlasUserConfig; that connection keeps the name 'localhost' because
                // ConnectionName is not read in this branch.
                if (connectionsNode == null)
                {
                    //load single environment from within AtlasUserConfig
                    var connection = LoadDataConnection(node);
                    if (connection != null)
                    {
                        value.DataConnections.Add(connection);
                    }

                }
                else  //load multiple environments from sub-nodes
                {

                    foreach (XElement subNode in connectionsNode.Elements("DataConnection"))
                    {
                        var connection = LoadDataConnection(subNode);
                        if (connection != null)
                        {
                            // ConnectionName is read only for wrapped connections, and falls back
                            // to the 'localhost' set in LoadDataConnection.
                            connection.ConnectionName = LoadString(subNode, "ConnectionName", connection.ConnectionName);
                            value.DataConnections.Add(connection);
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Each absent element leaves the DataConnection default (empty string or false), and
        /// LocalCustomPath and DataSource are not read here. A value such as
        /// &lt;WebService&gt;yes&lt;/WebService&gt; fails bool.Parse, surfaces as the wrapped
        /// exception from LoadBoolean, and aborts the whole Load.
        /// </summary>
        private static DataConnection LoadDataConnection(XElement node)
        {
             DataConnection value = null;

            if (node != null)
            {
                value = new DataConnection();
                value.ConnectionName = "localhost";
                value.ServerName = LoadString(node, "ServerName", value.ServerName);
                value.PortNumber = LoadString(node, "PortNumber", value.PortNumber);
                value.LoggingEnabled = LoadBoolean(node, "LoggingEnabled", value.LoggingEnabled);
                value.LogPath = LoadString(node, "LogPath", value.LogPath);
                value.LocalCustomEnabled = LoadBoolean(node, "LocalCustomEnabled", value.LocalCustomEnabled);
                value.SharedPath = LoadString(node, "SharedPath", value.SharedPath);
                value.WebService = LoadBoolean(node, "WebService", value.WebService);

            }

            return value;
        }
    }
}
