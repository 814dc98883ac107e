/*
 * Exercises the save-as and publish view models against DesktopParts on the collection's host
 * folder. The save-as test saves a presentation, then checks that the view model starts in error
 * because the proposed name is taken. It changes the name and type, runs the save command and
 * reloads the new file. The publish test first registers a PublishingManagement in ClientService's
 * Unity container, so the client given to the view model supplies the publish folder and the user
 * groups.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyriRen.Atlas6.Client.Shared.Proxy;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Contract;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared.Proxy;
using Unity;
using Xunit;

namespace DesktopClient.Tests
{
    /// <summary>
    /// The presentation dialogs MainViewModel's SaveAsCommand, DuplicateProjectCommand and
    /// PublishCommand open, on the controller as the desktop client builds it; the saves given to
    /// them are MainViewModel's SaveProjectWorkspace and SaveProjectFile less the thumbnail
    /// (rendered by the view).
    /// </summary>
    [Collection(DesktopHost.Collection)]
    public class ProjectTests
    {
        /// <summary>
        /// Only its Folder is used: as the workspace root and as the parent of the shared publish
        /// folder.
        /// </summary>
        private readonly DesktopHost _host;

        public ProjectTests(DesktopHost host)
        {
            _host = host;
        }

        [Fact]
        public void SaveAsStoresACopyUnderTheNewNameAndTypeAndRefusesATakenName()
        {
            var parts = new DesktopParts(_host.Folder);
            var project = DesktopParts.SalesProject("Quarter");
            parts.Workspace.SavePresentation(project);
            var reloaded = false;

            // The reload callback sets the flag checked after saving; the save delegate writes the
            // project into the given workspace.
            var saveAs = new ProjectSaveAsViewModel("Save As", parts.Controller, parts.Workspace, project, () => reloaded = true, (w, p) => w.SavePresentation(p));
            // Before the name is changed the view model already reports the title-exists error,
            // because "Quarter" was saved just above.
            Assert.Equal(AtlasLabel.Instance.PresentationTitleAlreadyExists, saveAs.ErrorMessage);
            saveAs.FileName = "Quarter Poster";
            saveAs.TargetProjectType = ProjectType.Poster;
            Assert.False(saveAs.HasError);
            saveAs.SaveProjectCommand.Execute(null);

            Assert.True(reloaded);
            var copy = Workspace.LoadPresentation(parts.Workspace.GetPresentationFileList().Single(f => Path.GetFileNameWithoutExtension(f.FileName) == "Quarter Poster").FileName);
            Assert.Equal(ProjectType.Poster, copy.ProjectType);
            Assert.Equal("Sales", copy.Pages.Single().Title);
            // The source project keeps its name, so the save writes a copy under the new name and
            // type rather than renaming the original.
            Assert.Equal("Quarter", project.Name);
        }

        [Fact]
        public void PublishingCopiesThePresentationIntoTheSharedFolderOfEachChosenGroup()
        {
            var shared = Path.Combine(_host.Folder, "Shared");
            // Registered before ClientService.Client(true) is called below, so the client it
            // returns talks to this double.
            ClientService.Container.RegisterInstance<IManagementService>(new PublishingManagement(shared, "Finance", "Sales"));
            var project = DesktopParts.SalesProject("Quarter");
            var closed = false;

            // The save delegate writes the project into the folder the view model chooses for each
            // selected group.
            var publish = new PublishProjectViewModel(project, ClientService.Client(true), null, (p, folder) => Workspace.SavePresentation(p, folder));
            publish.CloseRequest += () => closed = true;
            // TargetPath comes from the config's MobilePublishLocation, here the "Shared" folder
            // under the host folder.
            Assert.Equal(shared, publish.TargetPath);
            // With no group selected, publishing cannot run.
            Assert.False(publish.PublishCommand.CanExecute(null));
            publish.UserGroupsList.Single(g => g.Name == "Sales").IsSelected = true;
            publish.PublishCommand.Execute(null);

            Assert.True(closed);
            // Each selected group gets its own subfolder:
            // Shared/Sales/Presentations/Quarter.atlas6proj.
            Assert.Equal("Quarter", Workspace.LoadPresentation(Path.Combine(shared, "Sales", "Presentations", "Quarter.atlas6proj")).Name);
            // The unselected group gets no folder at all.
            Assert.False(Directory.Exists(Path.Combine(shared, "Finance")));
        }

        /// <summary>The management service's settings and user groups as an administrator set them.</summary>
        private sealed class PublishingManagement : ManagementResilientProxy
        {
            private readonly string _publishLocation;
            private readonly string[] _groups;

            public PublishingManagement(string publishLocation, params string[] groups)
            {
                _publishLocation = publishLocation;
                _groups = groups;
            }

            /// <summary>
            /// One UserGroup per name, in the order given, with only Name set.
            /// </summary>
            public override List<UserGroup> GetUserGroups()
            {
                return _groups.Select(name => new UserGroup { Name = name }).ToList();
            }

            /// <summary>
            /// Only MobilePublishLocation is filled in; every other setting keeps its default.
            /// </summary>
            public override ManagementServiceConfig GetConfig()
            {
                return new ManagementServiceConfig { MobilePublishLocation = _publishLocation };
            }
        }
    }
}
