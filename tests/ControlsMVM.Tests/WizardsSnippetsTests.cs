using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// A report snippet saved as the save-snippet wizard's last step saves it, into a workspace folder
    /// on disk; listed as the snippets library lists a workspace's files; pasted into the document
    /// through the import behaviour the add-in controller hands it. The wizard and library view
    /// models themselves carry WPF types (help visibility, drag data) and don't load under Mono; the
    /// controller's connection check before the import shows a WPF wait cursor and is left unset.
    /// </summary>
    public class WizardsSnippetsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "atlas-snippets-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void ASavedSnippetIsListedFromItsWorkspaceAndPastedUnderAFreeName()
        {
            IWorkspace workspace = new Workspace(new DirectoryInfo(Path.Combine(_folder, "Local")));
            var report = ClientQuery.CreateReport(ReportType.ReportList);
            report.ContentControlTitle = "Customers";

            var context = new ImportSnippetContext
            {
                Workspace = workspace,
                Directory = new ImportDirNode(workspace.SnippetsDirectory, workspace.Title),
                SnippetTitle = "Customer list"
            };
            new SnippetsManagerViewModel(null).OnSaveCompleted(context, AtlasSnippet.Create(report));

            SnippetFileInfo file = workspace.GetSnippets().Single();
            var listed = new SnippetNode(file, workspace.LoadSnippet(file.FileName));

            IList<IQuery> pasted = null;
            var paste = new ImportSnippetBehaviour(name => name == "Customers", () => new List<UploadQuery>(), () => new List<BatchTask>(), queries => pasted = queries);
            paste.Import(null, listed.Snippet);

            Assert.Equal("Customer list", listed.Title);
            Assert.Equal("Customers_1", ((ClientQuery)pasted.Single()).ContentControlTitle);
        }
    }
}
