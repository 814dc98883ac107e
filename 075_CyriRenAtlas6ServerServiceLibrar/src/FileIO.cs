/*
 * Saves and loads Atlas project properties as DataContract XML. On load, it merges the saved
 * entity list with entities freshly parsed from the LLBLGen project file that the properties point
 * to. Labels, relationships, enum and inherited types, and default report fields are carried over
 * from saved entities onto fresh ones with the same name. The fresh list then replaces the saved
 * one. Warnings about duplicates and dropped entities go to the Messenger on AppendToLogs. Load
 * failures go out on Error, and the load returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.ServerServiceLibrary.DB.Resources
{
    public static class FileIO
    {
        #region Public Methods

        /// <summary>
        /// Writes to the path held in AtlasProjectFileName, so that path must be set, and an
        /// existing file is overwritten. Unlike loading, nothing is caught here, so IO or
        /// serialization errors reach the caller.
        /// </summary>
        public static void SaveProjectProperties(ProjectProperties projectProperties)
        {
            DataContractSerializer dcs = new DataContractSerializer(typeof(ProjectProperties));

            var fileName = projectProperties.AtlasProjectFileName;

            var settings = new XmlWriterSettings { Indent = true };

            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                dcs.WriteObject(writer, projectProperties);
            }
        } 

        /// <summary>
        /// The overload discards the warnings list, but the other overload still publishes any
        /// warnings on AppendToLogs.
        /// </summary>
        public static ProjectProperties LoadProjectProperties(string filename)
        {
            IList<string> alerts = new List<string>();
            return LoadProjectProperties(filename, out alerts);
        }

        /// <summary>
        /// Returns null on any failure, including an unreadable LLBLGen file, because
        /// GetEntityDefinitions rethrows. Warnings stays null when the failure happens before the
        /// LLBLGen parse succeeds; otherwise it holds whatever had been collected.
        /// </summary>
        public static ProjectProperties LoadProjectProperties(string filename, out IList<string> warnings)
        {
            warnings = null;
            ProjectProperties projectProperties;

            try
            {
                DataContractSerializer dcs = new DataContractSerializer(typeof(ProjectProperties));

                // FileShare.None opens the file exclusively, so opening fails while another handle
                // has it open.
                using (Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    projectProperties = (ProjectProperties)dcs.ReadObject(stream);
                }

                // Get entities from llblGen file (a relative name is taken from the Atlas project's folder)
                var entityListDefault = FileIO.GetEntityDefinitions(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filename)), projectProperties.LlblGenProjectFileName));

                // The out parameter is assigned only after the LLBLGen file has been parsed, so
                // callers can tell an early failure by a null list.
                var warningsList = new List<string>();
                warnings = warningsList;

                // Reporting on dup entities in llbl project
                foreach (var group in entityListDefault.ToLookup(x => x.Name))
                {
                    // One warning is added per duplicated name; for example, three entities named
                    // Customer give a single warning. The lookup compares names case-sensitively.
                    if (group.Count() > 1)
                    {
                        warningsList.Add("Duplicate entities detected in LLBL project file - " + group.Key);
                    }
                }

                // A null saved list is treated as empty, so every LLBLGen entity is kept, with no
                // labels carried over.
                var entityList = projectProperties.EntityDefinitionList ?? new List<EntityDefinition>();

                // Reporting on dup entities in atlas project
                foreach (var group in entityList.ToLookup(x => x.Name))
                {
                    if (group.Count() > 1)
                    {
                        warningsList.Add("Duplicate entities detected in Atlas project file - " + group.Key);
                    }
                }

                // Checks for entities with new name between defined in atlas project and read from llbl project
                var newEntityNames = entityListDefault.GroupBy(ent => ent.Name).ToDictionary<IGrouping<string, EntityDefinition>, string, EntityDefinition>(group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase);
                // GroupBy is case-sensitive but the dictionary is not, so names that differ only
                // in case, such as Order and order, make ToDictionary throw and the whole load
                // return null. For exact duplicates, only the first entity of each group is kept.
                var currentEntityNames = entityList.GroupBy(ent => ent.Name).ToDictionary<IGrouping<string, EntityDefinition>, string, EntityDefinition>(group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase);

                // Incorporate current values into new values
                foreach (KeyValuePair<string, EntityDefinition> newEntity in newEntityNames)
                {
                    // Matching is case-insensitive, so a saved customer updates the LLBLGen entity
                    // Customer, and the LLBLGen spelling is kept.
                    if (currentEntityNames.ContainsKey(newEntity.Key))
                    {
                        // copy label and relationships
                        newEntity.Value.Label = currentEntityNames[newEntity.Key].Label;
                        newEntity.Value.EntityRelationships = currentEntityNames[newEntity.Key].EntityRelationships;

                        // Get new and current fields - use dictionary for fast lookup
                        var newFields = newEntity.Value.Fields.ToDictionary(x => x.Name);
                        // Field names are keyed case-sensitively, unlike entity names. A duplicate
                        // field name within one entity throws and fails the load.
                        var currentFields = currentEntityNames[newEntity.Key].Fields.ToDictionary(x => x.Name);

                        // Get new and current report fields if present - use dictionary for fast lookup
                        Dictionary<string, Field> newReportFields = null;
                        // The report list is rebuilt only when the saved entity had one. It
                        // follows LLBLGen field order, and saved report fields missing from
                        // LLBLGen are dropped silently. For example, saved {Id, OldCol} with
                        // LLBLGen fields Id, Name gives [Id].
                        if (currentEntityNames[newEntity.Key].DefaultReportFields != null)
                        {
                            newReportFields = currentEntityNames[newEntity.Key].DefaultReportFields.ToDictionary(x => x.Name);
                            newEntity.Value.DefaultReportFields = new List<Field>();
                        }

                        foreach (KeyValuePair<string, Field> item in newFields)
                        {
                            Field newField = item.Value;
                            if (currentFields.ContainsKey(item.Key))
                            {
                                // Labels
                                newField.Label = currentFields[item.Key].Label;

                                // EnumTypes and InheritedTypes in case database field names are updated via llblgen and remain the same in the Atlas project
                                newField.EnumType = currentFields[item.Key].EnumType;
                                newField.InheritedType = currentFields[item.Key].InheritedType;
                            }

                            // The report list holds the fresh Field objects, so those entries
                            // already carry the label and types copied just above.
                            if (newReportFields != null && newReportFields.ContainsKey(newField.Name))
                            {
                                newEntity.Value.DefaultReportFields.Add(newField);
                            }
                        }

                        // Removing each matched name leaves only saved entities that are absent
                        // from LLBLGen, which the next loop reports.
                        currentEntityNames.Remove(newEntity.Key);
                    }
                }

                // Check for removed entities
                foreach (KeyValuePair<string, EntityDefinition> deletedEntity in currentEntityNames)
                {
                    // These entities are not in the result, so their labels and relationships are
                    // lost on the next save.
                    warningsList.Add("Entity not added as it does not exist in the llblGen project - " + deletedEntity.Key);
                }

                // The result contains LLBLGen entities only. Entities with no saved match come
                // through with no label or relationships copied from the project file.
                projectProperties.EntityDefinitionList = newEntityNames.Values.ToList();

                if (warningsList.Count > 0)
                {
                    // The message is sent as a List of strings, so recipients must register for
                    // that type with the AppendToLogs token.
                    Messenger.Default.Send(warningsList, Constants.MessageToken.AppendToLogs);
                }
            }
            catch (Exception ex)
            {
                projectProperties = null;
                // A failure inside GetEntityDefinitions has already been sent on Error, so a bad
                // LLBLGen file produces two Error messages before this returns null.
                Messenger.Default.Send(new NotificationMessage<Exception>(ex, "Error loading project properties"), Constants.MessageToken.Error);
            }

            return projectProperties;
        }

        /// <summary>
        /// Reads entities and fields from an LLBLGen project XML. Errors are sent on the Error
        /// token and then rethrown, so a partly parsed file gives no list.
        /// </summary>
        public static IList<EntityDefinition> GetEntityDefinitions(string filename)
        {
            IList<EntityDefinition> entityDefinitions = new List<EntityDefinition>();

            try
            {
                // Read entity definitions
                XDocument doc = XDocument.Load(filename);
                // The root is checked by local name, so a namespaced Project root still passes. It
                // also needs a TargetFrameworkName attribute; otherwise the file is rejected as
                // invalid.
                if (doc.Root != null
                    && doc.Root.Name.LocalName.Equals(Constants.LlblGenConstants.Project)
                    && doc.Root.HasAttributes
                    && doc.Root.Attribute(Constants.LlblGenConstants.TargetFrameworkName) != null)
                {
                    foreach (XElement element in doc.Descendants(Constants.LlblGenConstants.EntityDefinition))
                    {
                        // Get Fields
                        var fields = new List<Model.Field>();
                        // First throws when an EntityDefinition has no Fields element, which fails
                        // the whole parse. Only the first Fields element of each entity is read.
                        foreach (XElement field in element.Descendants(Constants.LlblGenConstants.Fields).First().Descendants(Constants.LlblGenConstants.Field))
                        {
                            if (field != null)
                            {
                                var name = string.Empty;
                                var type = string.Empty;
                                // Missing attributes default to an empty name and type, a length
                                // of 0, and not primary key.
                                var maxLength = 0;
                                bool isPrimaryKey = false;
                                if (field.Attribute(Constants.LlblGenConstants.Name) != null)
                                {
                                    name = field.Attribute(Constants.LlblGenConstants.Name).Value;
                                }
                                if (field.Attribute(Constants.LlblGenConstants.Type) != null)
                                {
                                    type = field.Attribute(Constants.LlblGenConstants.Type).Value;
                                }
                                if (field.Attribute(Constants.LlblGenConstants.MaxLength) != null)
                                {
                                    // Int32.Parse throws on a non-numeric length. bool.Parse
                                    // accepts only true or false, in any case, so a value such as
                                    // 1 throws and aborts the parse.
                                    maxLength = Int32.Parse(field.Attribute(Constants.LlblGenConstants.MaxLength).Value);
                                }
                                if (field.Attribute(Constants.LlblGenConstants.IsPrimaryKey) != null)
                                {
                                    isPrimaryKey = bool.Parse(field.Attribute(Constants.LlblGenConstants.IsPrimaryKey).Value);
                                }
                                fields.Add(new Model.Field
                                {
                                    Name = name,
                                    Type = type,
                                    MaxLength = maxLength,
                                    IsPrimaryKey = isPrimaryKey
                                });
                            }
                        }

                        // An entity without a Name attribute is added with an empty name.
                        var entityName = string.Empty;
                        if (element != null)
                        {
                            if (element.Attribute(Constants.LlblGenConstants.Name) != null)
                            {
                                entityName = element.Attribute(Constants.LlblGenConstants.Name).Value;
                            }
                        }

                        entityDefinitions.Add(new EntityDefinition
                        {
                            Name = entityName,
                            Fields = fields
                        });
                    }
                }
                else
                {
                    throw new Exception(Constants.ExceptionMessages.InvalidLlblGenFileMsg);
                }
            }
            catch (Exception ex)
            {
                Messenger.Default.Send(new NotificationMessage<Exception>(ex, "Error getting entity definitions"), Constants.MessageToken.Error);
                // Rethrowing keeps the original stack trace, and callers get no partial list.
                throw;
            }

            return entityDefinitions;
        } 
        #endregion
    }
}
