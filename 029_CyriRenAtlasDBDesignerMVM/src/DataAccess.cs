/*
 * Reads and writes designer project data and builds the generated code. GetEntityDefinitions turns
 * the entity project XML into EntityDefinition and Field objects. LoadProjectProperties
 * deserializes a saved ProjectProperties, replaces its entity list with the one read from that
 * XML, and copies the saved labels, relationships, enum types and inherited types onto entities
 * whose names match. SaveProjectProperties writes the object back with DataContractSerializer.
 * ProjectBuild checks both generated csproj files, stamps assembly versions, enables signing and
 * runs msbuild on each, collecting output in the static BuildMessages buffer. Load failures,
 * warnings and build output leave through the default messenger, and the load methods return null
 * on error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml.Linq;
using CyriRen.Atlas.DBDesigner.MVM.Model;
using CyriRen.Atlas40.ServerServiceResource;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections;
using GalaSoft.MvvmLight.Messaging;
using System.IO;

namespace CyriRen.Atlas.DBDesigner.MVM
{
    public static class DataAccess
    {
        #region Properties

        /// <summary>
        /// ProjectBuild creates a new buffer on each call, and the msbuild output callback appends
        /// to it while a build runs.
        /// </summary>
        private static StringBuilder BuildMessages { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts the specified LLBL Gen project fiel to a list of <see cref="EntityDefinition">EntityDefinition</see>.
        /// </summary>
        /// <param name="filename">LLBL Gen project filename.</param>
        /// <returns>A list of <see cref="EntityDefinition">EntityDefinition</see>, or null if the file cannot be read.</returns>
        public static IList<EntityDefinition> GetEntityDefinitions(string filename)
        {
            IList<EntityDefinition> entityDefList = new List<EntityDefinition>();
            try {
                XDocument xmlDoc;
                // DTDs are parsed, but with no XmlResolver, so external DTD files and entities are
                // not fetched. Whitespace-only nodes are dropped.
                using (var xmlReader = XmlReader.Create(filename, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, IgnoreWhitespace = true }))
                {
                    xmlDoc = XDocument.Load(xmlReader);
                }

                // The file counts as an LLBL Gen project only if its root is Project and carries
                // TargetFrameworkName; anything else throws and yields no list.
                if (xmlDoc.Root != null && xmlDoc.Root.Name.LocalName.Equals(Constants.LlblGenConstants.Project) && 
                    xmlDoc.Root.HasAttributes && xmlDoc.Root.Attribute(Constants.LlblGenConstants.TargetFrameworkName) != null)
                {
                    // Descendants matches at any depth, so every EntityDefinition under the root
                    // is read, in document order.
                    foreach (var entityNode in xmlDoc.Descendants(Constants.LlblGenConstants.EntityDefinition))
                    {
                        var fieldList = new List<Field>();
                        // First throws if an entity has no Fields element; the catch below then
                        // returns no list rather than the entities read so far.
                        foreach (
                            var fieldNode in entityNode.Descendants(Constants.LlblGenConstants.Fields).First().Descendants(Constants.LlblGenConstants.Field)
                                )
                        {
                            if (fieldNode != null)
                            {
                                // Missing attributes fall back to an empty name and type, a
                                // MaxLength of 0, and not primary key.
                                var fieldName = String.Empty;
                                var type = String.Empty;
                                var maxLength = 0;
                                var isPrimaryKey = false;
                                if (fieldNode.Attribute(Constants.LlblGenConstants.Name) != null)
                                {
                                    fieldName = fieldNode.Attribute(Constants.LlblGenConstants.Name).Value;
                                }
                                if (fieldNode.Attribute(Constants.LlblGenConstants.Type) != null)
                                {
                                    type = fieldNode.Attribute(Constants.LlblGenConstants.Type).Value;
                                }
                                if (fieldNode.Attribute(Constants.LlblGenConstants.MaxLength) != null)
                                {
                                    // int.Parse throws on a non-numeric value. That lands in the
                                    // catch and discards the whole list, not just this field.
                                    maxLength = int.Parse(fieldNode.Attribute(Constants.LlblGenConstants.MaxLength).Value);
                                }
                                if (fieldNode.Attribute(Constants.LlblGenConstants.IsPrimaryKey) != null)
                                {
                                    // bool.Parse accepts True or False in any letter case and
                                    // throws on anything else, with the same effect as a bad
                                    // MaxLength.
                                    isPrimaryKey = bool.Parse(fieldNode.Attribute(Constants.LlblGenConstants.IsPrimaryKey).Value);
                                }
                                fieldList.Add(new Field
                                {
                                    Name = fieldName,
                                    Type = type,
                                    MaxLength = maxLength,
                                    IsPrimaryKey = isPrimaryKey


                                });
                            }
                        }
                        // The entity name is read after its fields. An entity with no Name
                        // attribute is still added, with an empty name.
                        var entityName = String.Empty;
                        if (entityNode != null && entityNode.Attribute(Constants.LlblGenConstants.Name) != null)
                        {
                            entityName = entityNode.Attribute(Constants.LlblGenConstants.Name).Value;
                        }
                        entityDefList.Add(new EntityDefinition { Name = entityName, Fields = fieldList });

                    }
                }
                else
                {
                    throw new Exception(Constants.ExceptionMessages.InvalidLlblGenFileMsg);
                }
            }
            catch (Exception ex)
            {
               
                // Errors are reported through the messenger instead of thrown, and null is returned
                // so that a partly read or missing file is not taken for a project with fewer entities.
                entityDefList = null;
                Messenger.Default.Send(ex, Constants.MessageToken.Exception);       
            }
            return entityDefList;
        }

        /// <summary>
        /// Saves the Project Properties from the GUI
        /// </summary>
        /// <param name="projectProperties">Represents the <see cref="ProjectProperties">ProjectProperties</see> object.</param>
        public static void SaveProjectProperties(ProjectProperties projectProperties)
        {
            // Overwrites the file named by AtlasProjectFileName. There is no catch here, so IO and
            // serialization errors reach the caller.
            var ser = new DataContractSerializer(typeof(ProjectProperties));

            // Create the XmlWriter object and write some content.
            using (var writer = XmlWriter.Create(projectProperties.AtlasProjectFileName, new XmlWriterSettings {Indent = true}))
            {
                ser.WriteObject(writer, projectProperties);
            }
        }

        /// <summary>
        /// Deserializes the saved project, then treats the entity project file as the authority on
        /// which entities exist. Its entities replace EntityDefinitionList, and saved data is
        /// copied only onto entities whose names match. Warnings go out as one list on
        /// AppendToLogs. On any exception the exception is sent and null is returned.
        /// </summary>
        public static ProjectProperties LoadProjectProperties(string filename)
        {
            ProjectProperties projProperties;
            try
            {
                var ser = new DataContractSerializer(typeof(ProjectProperties));

                // FileShare.None keeps other handles from opening the file until the object has
                // been read.
                using (Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    projProperties = (ProjectProperties)ser.ReadObject(stream);
                }

                // If this returns null after sending its own exception, ToLookup below throws on
                // the null list. The catch then sends a second exception and returns null.
                var llblEntityDefinitions = GetEntityDefinitions(projProperties.LlblGenProjectFileName);

                // Duplicate, orphan and similar messages are collected here and sent together once
                // the merge is done.
                var exceptionMessageList = new List<string>();

                //Debug code
                var testLLBLEntityDefinitions =
                    llblEntityDefinitions.ToLookup(x => x.Name).Where(g => g.Count() > 1);
                // Each name that occurs more than once gives one message. For example, three
                // entities named Order give a single line. These loops only report; the
                // dictionaries below keep the first entity of each name.
                foreach (var grp in testLLBLEntityDefinitions)   
                {
                    exceptionMessageList.Add("Duplicate entities detected in LLBL project file - " + grp.Key);
                }

                var testProps = projProperties.EntityDefinitionList.ToLookup(x => x.Name).Where(g => g.Count() > 1);
                foreach (var grp in testProps)
                {
                    exceptionMessageList.Add("Duplicate entities detected in Atlas project file - " + grp.Key);
                }
                //End debug code

                var llblEntDefDict = llblEntityDefinitions.GroupBy(ent => ent.Name).ToDictionary(
                    group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase);

                // GroupBy keeps the first entity of each name. Both dictionaries compare keys
                // ignoring case, so a saved entity named order matches Order from the file.
                var projPropsEntDefDict = projProperties.EntityDefinitionList.GroupBy(ent => ent.Name)
                    .ToDictionary(group => group.Key, group => group.First(), StringComparer.InvariantCultureIgnoreCase);

                // Entities from the file drive the merge. A file entity with no saved match keeps
                // its parsed fields and gets no label or relationships. Each matched saved entry
                // is removed, so only orphans remain afterwards.
                foreach (var projEntDefKvp in llblEntDefDict)
                {
                    //We found a match
                    if (projPropsEntDefDict.ContainsKey(projEntDefKvp.Key))
                    {
                        // The saved label and relationship list are assigned by reference, not
                        // copied.
                        projEntDefKvp.Value.Label = projPropsEntDefDict[projEntDefKvp.Key].Label;
                        projEntDefKvp.Value.EntityRelationships = projPropsEntDefDict[projEntDefKvp.Key].EntityRelationships;

                        //update the fields as well
                        var llblEntDefFieldDict = projEntDefKvp.Value.Fields.ToDictionary(x => x.Name);
                        // Field names match exactly, case included, unlike entity names.
                        // ToDictionary throws if a saved entity lists the same field name twice,
                        // which ends the whole load in the catch.
                        var projPropsEntDefFieldDict = projPropsEntDefDict[projEntDefKvp.Key].Fields.ToDictionary(x => x.Name);
                        Dictionary<string, Field> projPropsDefaultFieldListDict = null;
                        // DefaultReportFields is rebuilt only when the saved entity has a list. It
                        // then holds the file's Field objects whose names appear in the saved
                        // list, so saved default fields no longer in the file are dropped.
                        if (projPropsEntDefDict[projEntDefKvp.Key].DefaultReportFields != null)
                        {
                            projPropsDefaultFieldListDict = projPropsEntDefDict[projEntDefKvp.Key].DefaultReportFields.ToDictionary(x => x.Name);
                            projEntDefKvp.Value.DefaultReportFields = new List<Field>();
                        }

                        foreach (var projEntDefFieldKvp in llblEntDefFieldDict)
                        {
                            var field = projEntDefFieldKvp.Value;
                            // Only Label, EnumType and InheritedType carry over. Name, Type,
                            // MaxLength and IsPrimaryKey keep the values parsed from the file.
                            if (projPropsEntDefFieldDict.ContainsKey(projEntDefFieldKvp.Key))
                            {
                                field.Label = projPropsEntDefFieldDict[projEntDefFieldKvp.Key].Label;
                                field.EnumType = projPropsEntDefFieldDict[projEntDefFieldKvp.Key].EnumType;
                                field.InheritedType = projPropsEntDefFieldDict[projEntDefFieldKvp.Key].InheritedType;
                            }
                            if(projPropsDefaultFieldListDict != null)
                            {
                                if (projPropsDefaultFieldListDict.ContainsKey(field.Name))
                                {
                                    // The list receives the same Field instance that sits in
                                    // Fields, so both lists share these objects.
                                    projEntDefKvp.Value.DefaultReportFields.Add(field);
                                }
                            }
                        }

                        //remove from the dictionary as it is valid
                        projPropsEntDefDict.Remove(projEntDefKvp.Key);
                    }
                }

                //now report any entities left in projPropsEntDefDict as they no longer exist in the llblgen project file
                foreach (var projPropsEntDef in projPropsEntDefDict)
                {
                    // These orphans are only reported. They are left out of the rebuilt list
                    // below, so their saved labels and relationships are lost on the next save.
                    exceptionMessageList.Add("Entity not added as it does not exist in the llblGen project - " + projPropsEntDef.Key);
                }

                // The rebuilt list comes from the file's entities, first of each name, with saved
                // data already merged in.
                projProperties.EntityDefinitionList = llblEntDefDict.Values.ToList();

                //send messages back to the main view window to be output to the logs
                if (exceptionMessageList.Count > 0)
                {
                    // Nothing is sent when the merge produced no warnings.
                    Messenger.Default.Send(exceptionMessageList, Constants.MessageToken.AppendToLogs);
                }
            }
            catch (Exception ex)
            {
                // Any failure in deserializing, reading the file or merging returns null, never a
                // partly merged object.
                projProperties = null;
                Messenger.Default.Send(ex, Constants.MessageToken.Exception);
                
            }
            return projProperties;
        }

        public static IList<Label> LoadLabels(string filename)
        {
            var labelList = new List<Label>();
            if (File.Exists(filename))
            {
                var reader = new StreamReader(File.OpenRead(filename));
                var line = reader.ReadLine();
                while (line != null)
                {
                    if (line.StartsWith("@"))
                    {
                        var firstSpace = line.IndexOf(" ");
                        labelList.Add(new Label
                        {
                            LabelId = line.Substring(0, firstSpace),
                            LabelValue = line.Substring(firstSpace + 1)
                        });
                    }
                    line = reader.ReadLine();
                }
                reader.Close();
            }
            return labelList;
        }

        /// <summary>
        /// Project paths are built by joining codeLocation and each file name with a backslash. If
        /// either project is missing, nothing is built and only the missing names are sent.
        /// Otherwise each project in turn gets its version set, signing enabled and an msbuild run,
        /// and all the collected output is sent once on AppendToOutput.
        /// </summary>
        public static void ProjectBuild(string codeLocation)
        {
            // Check first that the files exist before starting the build and show missing ones to the user via the output.
            BuildMessages = new StringBuilder();

            foreach (string projectFilename in Constants.GeneratedProjectNames)
            {
                if (!File.Exists(codeLocation + '\\' + projectFilename))
                {
                    BuildMessages.AppendLine(string.Format("File not found '{0}'.", codeLocation + '\\' + projectFilename));
                }
            }

            // An empty buffer means every project file was found.
            if (BuildMessages.Length.Equals(0))
            {
                foreach (string projectFilename in Constants.GeneratedProjectNames)
                {
                    var projectFilenameLoc = codeLocation + '\\' + projectFilename;

                    // The version and signing edits are saved to disk before msbuild reads the
                    // project, so the build picks them up.
                    AssemblyVersionSet(codeLocation, projectFilename);
                    SignAssemblySet(codeLocation, projectFilename);
                    CsprojBuild(projectFilenameLoc);
                }
            }
            Messenger.Default.Send(BuildMessages.ToString(), Constants.MessageToken.AppendToOutput);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The MSBuild project namespace, bound to the prefix a so the XPath queries can match the
        /// project's namespaced elements.
        /// </summary>
        public static readonly string MSBuildNamespace = "http://schemas.microsoft.com/developer/msbuild/2003";

        /// <summary>
        /// The key file is named relative to the project, so the csproj and the key file both sit
        /// in codeLocation.
        /// </summary>
        private static readonly string AtlasGeneratedCodeSNKFilename = "AtlasGeneratedCode.snk";
        /// <summary>
        /// Ensures the key file exists, then sets SignAssembly to true and
        /// AssemblyOriginatorKeyFile to the key file name, and saves the csproj in place.
        /// SelectSingleNode edits the first matching element. When none exists, a new PropertyGroup
        /// holding the element is appended to Project.
        /// </summary>
        private static void SignAssemblySet(string codeLocation, string generatedProjectName)
        {
            var atlasGeneratedCodeSNKFilepath = codeLocation + '\\' + AtlasGeneratedCodeSNKFilename;
            var generatedProjectNameLoc = codeLocation + '\\' + generatedProjectName;

            if (!File.Exists(atlasGeneratedCodeSNKFilepath))
            {
                Install.AtlasGeneratedCodeSNKFile(atlasGeneratedCodeSNKFilepath);
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(generatedProjectNameLoc);
            var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("a", MSBuildNamespace);

            var projectNode = xmlDoc.SelectSingleNode("/a:Project", nsmgr);
            var signAssembly = xmlDoc.SelectSingleNode("/a:Project/a:PropertyGroup/a:SignAssembly", nsmgr);

            //Have to add the node as it is missing
            if (signAssembly == null)
            {
                // New elements are created in the MSBuild namespace so the XPath above finds them
                // on later runs and no second group is added.
                var propertyGroup = xmlDoc.CreateElement("PropertyGroup", nsmgr.LookupNamespace("a"));
                signAssembly = xmlDoc.CreateElement("SignAssembly", nsmgr.LookupNamespace("a"));
                propertyGroup.AppendChild(signAssembly);
                projectNode.AppendChild(propertyGroup);
            }
            // Set on both the existing and the newly created element, so repeated builds leave a
            // single true value.
            signAssembly.InnerText = "true";

            // Add, or set, the AssemblyOriginatorKeyFile to the SNK file.
            var assemblyOriginatorKeyFile = xmlDoc.SelectSingleNode("/a:Project/a:PropertyGroup/a:AssemblyOriginatorKeyFile", nsmgr);

            //Have to add the node as it is missing
            if (assemblyOriginatorKeyFile == null)
            {
                var propertyGroup = xmlDoc.CreateElement("PropertyGroup", nsmgr.LookupNamespace("a"));
                assemblyOriginatorKeyFile = xmlDoc.CreateElement("AssemblyOriginatorKeyFile", nsmgr.LookupNamespace("a"));
                propertyGroup.AppendChild(assemblyOriginatorKeyFile);
                projectNode.AppendChild(propertyGroup);
            }
            assemblyOriginatorKeyFile.InnerText = AtlasGeneratedCodeSNKFilename;
            xmlDoc.Save(generatedProjectNameLoc);
        }

        /// <summary>
        /// Finds AssemblyInfo.cs in the folder named by the first segment of the project's Release
        /// OutputPath. It then rewrites the AssemblyVersion and AssemblyFileVersion lines to the
        /// fixed value passed in.
        /// </summary>
        private static void AssemblyVersionSet(string codelocation, string projectFilename)
        {
            var sourceFileLoc = codelocation + '\\' + OutputPath(codelocation + '\\' + projectFilename) + @"\AssemblyInfo.cs";
            SourceSet(sourceFileLoc, "[assembly: AssemblyVersion(", "\"4.0.0.0\")]");
            SourceSet(sourceFileLoc, "[assembly: AssemblyFileVersion(", "\"4.0.0.0\")]");
        }

        /// <summary>
        /// Uses the PropertyGroup whose Condition text equals the Release|AnyCPU test exactly,
        /// spacing included. It returns the OutputPath text before the first backslash; for
        /// example, X\Release\ gives X.
        /// </summary>
        private static string OutputPath(string projectFilename)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(projectFilename);
            var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("a", MSBuildNamespace);
            var outputPath = xmlDoc.SelectSingleNode("/a:Project/a:PropertyGroup[@Condition=\" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' \"]/a:OutputPath", nsmgr).InnerText;
            return outputPath.Substring(0, outputPath.IndexOf('\\'));
        }

        /// <summary>
        /// On the first line containing lineStart, everything from lineStart onward is replaced
        /// with lineStart followed by newLineEnd. For example, "[assembly: AssemblyVersion("
        /// followed by any old value becomes that prefix plus newLineEnd. Every line is written
        /// back even when nothing matched.
        /// </summary>
        private static void SourceSet(string csFilename, string lineStart, string newLineEnd)
        {
            var fileLines = File.ReadAllLines(csFilename);
            for (int i = 0; i < fileLines.Length; i++)
            {
                if (!fileLines[i].IndexOf(lineStart).Equals(-1))
                {
                    // Set version, capture any white space on left name line and add new access modifiers.
                    fileLines[i] = fileLines[i].Substring(0, fileLines[i].IndexOf(lineStart)) + lineStart + newLineEnd;
                    // Only the first matching line is changed.
                    break;
                }
            }
            File.WriteAllLines(csFilename, fileLines);
        }

        /// <summary>
        /// Runs the .NET 4 Framework msbuild under the WINDIR folder on one project with the
        /// Release configuration, hidden, and blocks until it exits. Each output line arrives at
        /// BuildProcessOutputDataReceived.
        /// </summary>
        private static void CsprojBuild(string csprojFilename)
        {
            var msbuildProcess = new Process();
            msbuildProcess.StartInfo.FileName = string.Format(@"{0}\Microsoft.NET\Framework\v4.0.30319\msbuild.exe",
                                                              Environment.GetEnvironmentVariable("WINDIR"));
            msbuildProcess.StartInfo.Arguments = string.Format(@"""{0}"" /target:build /property:Configuration=Release /nologo", csprojFilename);
            msbuildProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            msbuildProcess.StartInfo.RedirectStandardOutput = true;

            // Standard output can only be redirected when UseShellExecute is false.
            msbuildProcess.StartInfo.UseShellExecute = false;

            // Attach event handlers for process output.
            msbuildProcess.OutputDataReceived += BuildProcessOutputDataReceived;

            // Start the process and wait for it to exit.
            msbuildProcess.Start();

            // Starts the asynchronous read of the standard output stream.
            msbuildProcess.BeginOutputReadLine();

            // The parameterless WaitForExit also waits for the asynchronous output to reach end of
            // stream, so every line is in BuildMessages before ProjectBuild sends it.
            msbuildProcess.WaitForExit();
        }

        /// <summary>
        /// Called for each output line. Data is null at end of stream; that and empty lines are not
        /// appended.
        /// </summary>
        private static void BuildProcessOutputDataReceived(object sender, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                BuildMessages.AppendLine(outLine.Data);
            }
        }
        #endregion

    }
}
