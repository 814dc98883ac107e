/*
 * Builds a project with three versions and drives ManageVersionsViewModel over its version list.
 * The apply callback removes the handed-back versions from the project, and the export callback
 * captures the chosen version. The test checks that deleting touches only the dialog's own list
 * until ApplyCommand runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog;
using Xunit;

namespace DesktopClient.Tests
{
    /// <summary>
    /// The manage-versions dialog MainViewModel's ManageVersionsCommand opens; its apply is the
    /// command's own: the versions handed back leave the presentation.
    /// </summary>
    public class VersionTests
    {
        [Fact]
        public void DeletedVersionsLeaveThePresentationOnlyOnApplyAndExportTakesTheChosenOne()
        {
            var project = new Project { Name = "Quarter", ProjectVersions = new List<ProjectVersion>() };
            foreach (var description in new[] { "Draft", "Review", "Final" })
            {
                project.ProjectVersions.Add(new ProjectVersion { Description = description, CreatedDateTime = DateTime.UtcNow, Project = new Project { Name = "Quarter" } });
            }
            ProjectVersion exported = null;

            var manage = new ManageVersionsViewModel(project.ProjectVersions, versions => project.ProjectVersions.RemoveRange(versions), version => exported = version);
            // Index 1 is "Review"; both export and delete act on this selection.
            manage.SelectedItem = manage.ProjectVersions[1];
            manage.ExportCommand.Execute(null);
            manage.DeleteVersionCommand.Execute(null);

            Assert.Equal("Review", exported.Description);
            Assert.Equal(new[] { "Draft", "Final" }, manage.ProjectVersions.Select(v => v.Description));
            // Before apply the project still holds all three versions.
            Assert.Equal(3, project.ProjectVersions.Count);
            manage.ApplyCommand.Execute(null);
            Assert.Equal(new[] { "Draft", "Final" }, project.ProjectVersions.Select(v => v.Description));
        }
    }
}
