/*
 * Exercises the designer's DataAccess against the sample folder copied beside the test binaries.
 * It covers reading entity definitions from the LLBLGen project, saving an Atlas project file and
 * reopening it merged with that LLBLGen project, returning null when the LLBLGen project named in
 * the saved file is missing, and reading a label file. Each test instance gets its own temporary
 * .atlasproj path, which Dispose deletes, so no test reads a file another test saved. Log lines
 * that loading sends through the MvvmLight default Messenger are captured only while a recipient
 * is registered for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyriRen.Atlas.DBDesigner.MVM;
using CyriRen.Atlas.DBDesigner.MVM.Model;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace AtlasDB.Tests
{
    /// <summary>The Atlas DB designer's (029) file jobs through its DataAccess, on the shipped sample project.</summary>
    public class DesignerDataAccessTests : IDisposable
    {
        /// <summary>
        /// Every test reads the LLBLGen project and the label file from this folder under the test
        /// output directory, and none of them writes there.
        /// </summary>
        private static readonly string SampleFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AtlasDB");
        /// <summary>
        /// xUnit builds one instance per test, so each test gets a fresh, unique project file name
        /// in the temp folder.
        /// </summary>
        private readonly string _atlasProjectFile = Path.Combine(Path.GetTempPath(), "atlasdb-" + Guid.NewGuid().ToString("N") + ".atlasproj");

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so a test that never saves a
            // project still disposes cleanly.
            File.Delete(_atlasProjectFile);
        }

        [Fact]
        public void NewProjectReadsTheEntitiesOfTheLlblGenProject()
        {
            // Entities and their fields come straight from the .llblgenproj file; no Atlas project
            // file is involved here.
            IList<EntityDefinition> entities = DataAccess.GetEntityDefinitions(Path.Combine(SampleFolder, "AtlasDB.llblgenproj"));

            Assert.Equal(new[] { "Custgroup", "Custtable", "Custtrans", "Dimensions" }, entities.Select(entity => entity.Name));
            // 232 is the total number of fields across all four entities, not a per-entity count.
            Assert.Equal(232, entities.Sum(entity => entity.Fields.Count));
            // entities[1] is Custtable only because of the order asserted two lines above.
            Field account = entities[1].Fields.Single(field => field.Name == "Accountnum");
            Assert.True(account.IsPrimaryKey);
            Assert.Equal(20, account.MaxLength);
        }

        [Fact]
        public void SavedProjectOpensMergedWithTheLlblGenProject()
        {
            string llblGenProject = Path.Combine(SampleFolder, "AtlasDB.llblgenproj");
            // ToList gives a List, so an extra entity can be added before saving.
            List<EntityDefinition> entities = DataAccess.GetEntityDefinitions(llblGenProject).ToList();
            EntityDefinition customers = entities.Single(entity => entity.Name == "Custtable");
            // The label and the enum type exist only in the Atlas project file, while the removed
            // Memo field exists in the LLBLGen project; on reopen this shows which source wins for
            // each kind of data.
            customers.Label = new Label { LabelId = "@AT4100", LabelValue = "Customers" };
            customers.Fields.Single(field => field.Name == "Blocked").EnumType = "CustVendorBlocked";
            customers.Fields.RemoveAll(field => field.Name == "Memo");
            // An entity the LLBLGen project does not have is dropped on open and reported to the log.
            entities.Add(new EntityDefinition { Name = "Vendtable", Fields = new List<Field>() });
            DataAccess.SaveProjectProperties(new ProjectProperties
            {
                AtlasProjectFileName = _atlasProjectFile,
                LlblGenProjectFileName = llblGenProject,
                EntityDefinitionList = entities,
                EnumDefinitionList = new List<EnumDefinition> { new EnumDefinition { Id = 1, Name = "CustVendorBlocked", EnumValues = new List<EnumValueDefinition>() } },
                InheritedTypeList = new List<InheritedType>()
            });
            // The recipient must be registered before LoadProjectProperties runs, because the log
            // lines are sent during loading.
            var logs = new List<string>();
            var recipient = new object();
            Messenger.Default.Register<List<string>>(recipient, Constants.MessageToken.AppendToLogs, logs.AddRange);

            ProjectProperties opened;
            try
            {
                opened = DataAccess.LoadProjectProperties(_atlasProjectFile);
            }
            finally
            {
                // The default Messenger is shared by the whole process, so the recipient is
                // unregistered even if loading throws; otherwise the list would go on collecting
                // messages.
                Messenger.Default.Unregister(recipient);
            }

            EntityDefinition openedCustomers = opened.EntityDefinitionList.Single(entity => entity.Name == "Custtable");
            Assert.Equal("Customers", openedCustomers.Label.LabelValue);
            Assert.Equal("CustVendorBlocked", openedCustomers.Fields.Single(field => field.Name == "Blocked").EnumType);
            // Fields come from the LLBLGen project, so the field left out of the saved file is back.
            Assert.Equal(121, openedCustomers.Fields.Count);
            // The single enum saved earlier comes back from the Atlas project file unchanged.
            Assert.Equal("CustVendorBlocked", opened.EnumDefinitionList.Single().Name);
            Assert.DoesNotContain(opened.EntityDefinitionList, entity => entity.Name == "Vendtable");
            Assert.Contains("Entity not added as it does not exist in the llblGen project - Vendtable", logs);
        }

        [Fact]
        public void SavedProjectDoesNotOpenWhenItsLlblGenProjectIsMissing()
        {
            // The project names an LLBLGen file that does not exist, while its entity list is read
            // from the real one.
            DataAccess.SaveProjectProperties(new ProjectProperties
            {
                AtlasProjectFileName = _atlasProjectFile,
                LlblGenProjectFileName = Path.Combine(SampleFolder, "Missing.llblgenproj"),
                EntityDefinitionList = DataAccess.GetEntityDefinitions(Path.Combine(SampleFolder, "AtlasDB.llblgenproj")),
                EnumDefinitionList = new List<EnumDefinition>(),
                InheritedTypeList = new List<InheritedType>()
            });

            // Opened with no entities, the saved definitions would be lost on the next save.
            Assert.Null(DataAccess.LoadProjectProperties(_atlasProjectFile));
        }

        [Fact]
        public void LabelsAreReadFromTheLabelFile()
        {
            // LoadLabels parses a label file directly, without any project.
            IList<Label> labels = DataAccess.LoadLabels(Path.Combine(SampleFolder, "Labels", "axAT4de.ald"));

            // 13 is the number of labels in that one file.
            Assert.Equal(13, labels.Count);
            Assert.Equal("Debitoren", labels.Single(label => label.LabelId == "@AT4100").LabelValue);
        }
    }
}
