using System.Linq;
using CyriRen.Atlas6.Controls.MVM.ManageWorkspaces;
using Xunit;

namespace ControlsMVM.Tests
{
    /// <summary>
    /// Workspaces: the controller loads them from the client's saved-queries folder, the dialog the
    /// ribbon's Manage Workspaces opens creates and duplicates them (the dialog itself is WPF, so
    /// the test takes the controller's part after it closes), and the next session opens the one
    /// last chosen.
    /// </summary>
    public class WorkspaceTests : IClassFixture<AxClientFixture>
    {
        private readonly AxClientFixture _ax;

        public WorkspaceTests(AxClientFixture ax)
        {
            _ax = ax;
        }

        [Fact]
        public void AWorkspaceCreatedAndDuplicatedInTheDialogIsChosenAndReopenedNextSession()
        {
            var host = new ControllerHost(_ax.Logon(RefreshTests.Standard()));
            host.Controller.Initialize().Wait();
            Assert.Equal("Local", host.Controller.CurrentWorkspace.Title);

            var manage = new ManageWorkspacesViewModel(host.Controller, host.Controller.CurrentWorkspace);
            manage.Update();
            manage.NewWorkspaceTitle = "Sales";
            manage.NewWorkspaceCommand.Execute(null);
            manage.OnDuplicateWorkspace(manage.SelectedWorkspace);
            manage.SelectedWorkspace = manage.Workspaces.Single(w => w.Title == "Sales");

            Assert.True(manage.IsWorkspacesChanged);
            host.Controller.CurrentWorkspace = manage.SelectedWorkspace.Workspace;
            host.Controller.LoadWorkspaces();
            Assert.Equal(new[] { "Local", "Sales", "Sales-copy" }, host.Controller.Workspaces.Select(w => w.Title).OrderBy(t => t));

            var nextSession = new ControllerHost(_ax.Logon(RefreshTests.Standard()));
            nextSession.Controller.Initialize().Wait();
            Assert.Equal("Sales", nextSession.Controller.UserSettings.LastActiveWorkspaceTitle);
            Assert.Equal("Sales", nextSession.Controller.CurrentWorkspace.Title);
        }
    }
}
