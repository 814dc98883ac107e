/*
 * Runs the documentation builder view model's private steps by reflection on a copy of its
 * embedded template. PopulateWorkbookTableCodes fills the template's lookup tables.
 * BuildDocumentation then writes the help XML, and the client's Documentation class loads that
 * file to check features and services. Each test works in its own temporary folder, which Dispose
 * deletes recursively.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ClosedXML.Excel;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.DocumentationBuilder.ViewModels;
using Xunit;

namespace Scheduler.Tests
{
    /// <summary>
    /// The documentation builder's own steps on its embedded template: the reset fills the lookup
    /// tables, the build writes documentation.help.xml, which the client reads back. The view
    /// model's commands open WPF dialogs and message boxes, which Mono doesn't have, so the steps
    /// are called as the commands call them.
    /// </summary>
    public class DocumentationBuilderTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "atlas-docbuilder-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// GetUninitializedObject makes the view model without running any constructor, so its
        /// fields stay at their default values when the steps are invoked.
        /// </summary>
        private readonly MainViewModel _builder = (MainViewModel)FormatterServices.GetUninitializedObject(typeof(MainViewModel));

        public DocumentationBuilderTests()
        {
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Finds a non-public instance method by name and invokes it on the uninitialised view
        /// model. An exception thrown inside arrives wrapped in TargetInvocationException, which
        /// the second test unwraps. A misspelt name makes GetMethod return null, and the Invoke
        /// then throws NullReferenceException.
        /// </summary>
        private void Call(string method, params object[] args)
        {
            typeof(MainViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_builder, args);
        }

        private string Template()
        {
            var file = Path.Combine(_folder, "Atlas Documentation.xlsx");
            // The template is copied out of the builder assembly's manifest resources on each
            // call, so each test edits its own file on disk.
            using (var stream = typeof(MainViewModel).Assembly.GetManifestResourceStream("CyriRen.Atlas6.DocumentationBuilder.Atlas Documentation.xlsx"))
            using (var output = File.Create(file))
            {
                stream.CopyTo(output);
            }
            return file;
        }

        [Fact]
        public void ResetFillsTheLookupTablesAndBuildWritesTheHelpFile()
        {
            var template = Template();
            var helpFile = Path.Combine(_folder, "documentation.help.xml");

            // The reset runs before the build, on the same template file.
            Call("PopulateWorkbookTableCodes", template);
            Call("BuildDocumentation", template, helpFile);

            using (var workbook = new XLWorkbook(template))
            {
                var codes = workbook.Worksheet("Lists").Table("FeatureCodesTable").DataRange.Rows().Select(r => r.Cell(1).GetString()).ToList();
                Assert.Contains("Scheduler.Settings.Schedule", codes);
                Assert.Contains("DrillDown", codes);
                // After the reset, the first data row of the icons table is expected to have an
                // empty first cell.
                Assert.Equal("", workbook.Worksheet("Lists").Table("IconsTable").DataRange.FirstRow().Cell(1).GetString());
            }

            var documentation = new Documentation();
            using (var stream = File.OpenRead(helpFile))
            {
                documentation.Load(stream);
            }
            var feature = documentation.GetFeature("Scheduler.Settings.Schedule");
            Assert.Equal("Job schedule", feature.Title);
            Assert.Equal("When and how often a job refreshes its workbooks.", feature.Description);
            Assert.Equal("https://docs.example/atlas/scheduler", feature.Sources.Single().Url);
            var ax = documentation.GetService("Ax2012");
            Assert.Equal("Microsoft Dynamics AX 2012", ax.Description);
            Assert.Equal("https://docs.example/ax2012", ax.Sources.Single().Url);
            Assert.Equal("Customer transactions", ax.Entities.Single(e => e.Name == "CustTrans").Description);
        }

        [Fact]
        public void BuildIntoAFolderThatIsNotThereFailsInsteadOfPassingForBuilt()
        {
            var template = Template();
            // The "help" subfolder is never created, so the build has to fail when writing there.
            var helpFile = Path.Combine(_folder, "help", "documentation.help.xml");

            var error = Assert.Throws<TargetInvocationException>(() => Call("BuildDocumentation", template, helpFile));

            // The unwrapped cause must be DirectoryNotFoundException, so the missing folder
            // surfaces as an error and the build does not report success.
            Assert.IsType<DirectoryNotFoundException>(error.InnerException);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }
}
