/*
 * Drives the database designer's view models end to end by answering, through the shared default
 * Messenger, each request that its window would otherwise handle. Every instance gets a fresh
 * temporary folder and collects broadcast exceptions into _errors. Answer registers fixed replies
 * for the file and folder pickers. The first test creates, edits, saves and reopens a project. The
 * second lays out a service folder beside the program and publishes to it. Because
 * Messenger.Default and the ViewModelLocator statics are process-wide, Dispose unregisters this
 * instance and cleans up the locator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyriRen.Atlas.DBDesigner.MVM;
using CyriRen.Atlas.DBDesigner.MVM.Model;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel;
using CyriRen.Atlas40.ServerServiceResource;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace AtlasAdmin40.Tests
{
    /// <summary>
    /// The Atlas DB designer (028) on its view models (029): the test answers the messages its
    /// main window answers (file and folder pickers, the new project, preferences and publish
    /// windows), as the window can't run here.
    /// </summary>
    public class DBDesignerTests : IDisposable
    {
        /// <summary>
        /// Resolved from the test output directory, so the sample project must be copied beside the
        /// test assembly.
        /// </summary>
        private static readonly string SampleProject = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AtlasDB", "AtlasDB.llblgenproj");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the "N"
        /// format gives 32 hex digits without hyphens.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dbdesigner-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The view models report failures as messages rather than throwing, so the tests assert on
        /// this list.
        /// </summary>
        private readonly List<Exception> _errors = new List<Exception>();

        public DBDesignerTests()
        {
            Directory.CreateDirectory(_folder);
            // This instance is the recipient, so Unregister(this) in Dispose also drops this
            // handler along with every handler the test adds later.
            Messenger.Default.Register<Exception>(this, Constants.MessageToken.Exception, _errors.Add);
        }

        public void Dispose()
        {
            // Removes every registration this instance made, including the dialog answers, so none
            // of them answers requests during the next test.
            Messenger.Default.Unregister(this);
            ViewModelLocator.Cleanup();
            // The recursive delete also removes files the test wrote, such as the saved project.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Replies to the request on token by running its callback with value, as if the user had
        /// picked that path; calling it twice for one token registers two replies.
        /// </summary>
        private void Answer(Constants.MessageToken token, string value)
        {
            Messenger.Default.Register<NotificationMessageAction<string>>(this, token, callback => callback.Execute(value));
        }

        [Fact]
        public void NewProjectIsEditedSavedAndReopened()
        {
            string atlasProject = Path.Combine(_folder, "Sample.atlasproj");
            MainViewModel main = ViewModelLocator.MainStatic;
            ProjectProperties shown = null;
            // The new project view needs no window here; the test reaches
            // NewProjectViewModelStatic through the locator instead.
            Messenger.Default.Register<MainViewModel>(this, Constants.MessageToken.CreateNewProjectView, msg => { });
            // Each time preferences open, shown is overwritten and the properties are broadcast
            // back on BroadcastProjectProperties, so assertions see the most recent opening.
            Messenger.Default.Register<ProjectProperties>(this, Constants.MessageToken.CreatePreferencesView, projectProperties =>
            {
                shown = projectProperties;
                PreferencesViewModel window = ViewModelLocator.PreferencesViewModelStatic;
                Messenger.Default.Send(projectProperties, Constants.MessageToken.BroadcastProjectProperties);
            });
            // The save and open dialogs return the same file, so OpenCommand reloads exactly what
            // SaveCommand wrote.
            Answer(Constants.MessageToken.CreateOpenLlblGenProjectFileDialog, SampleProject);
            Answer(Constants.MessageToken.CreateOpenFileDialog, Path.Combine(_folder, "Labels"));
            Answer(Constants.MessageToken.CreateOpenFolderDialog, _folder);
            Answer(Constants.MessageToken.CreateSaveFileDialog, atlasProject);
            Answer(Constants.MessageToken.CreateOpenAtlasProjectFileDialog, atlasProject);

            // NewCommand asks for the new project view; the three Select commands then read the
            // answered dialogs, and OkCommand writes atlasProject.
            main.NewCommand.Execute(null);
            NewProjectViewModel newProject = ViewModelLocator.NewProjectViewModelStatic;
            newProject.SelectLlblGenProjectFileCommand.Execute(null);
            newProject.SelectLabelLocationCommand.Execute(null);
            newProject.SelectGeneratedCodeLocationCommand.Execute(null);
            newProject.OkCommand.Execute(null);
            Assert.True(File.Exists(atlasProject));

            // The first opening fills shown; the second, after save and reopen, replaces it with
            // the reloaded properties, so the assertion proves the edit survived the round trip.
            main.PreferencesCommand.Execute(null);
            PreferencesViewModel preferences = ViewModelLocator.PreferencesViewModelStatic;
            preferences.GeneratedCodeLocation = Path.Combine(_folder, "Generated");
            preferences.OkCommand.Execute(null);
            main.SaveCommand.Execute(null);
            main.OpenCommand.Execute(null);
            main.PreferencesCommand.Execute(null);

            Assert.Equal(Path.Combine(_folder, "Generated"), shown.GeneratedCodeLocation);
            // The entity names come from the sample project's definitions and are compared in this
            // order.
            Assert.Equal(new[] { "Custgroup", "Custtable", "Custtrans", "Dimensions" }, shown.EntityDefinitionList.Select(entity => entity.Name));
            Assert.Empty(_errors);
        }

        /// <summary>
        /// Publishing stops each chosen SQL Server service before it copies the assembly; Mono has
        /// no service control, so the stop is reported.
        /// </summary>
        [Fact]
        public void PublishListsTheDBServicesAndStopsTheChosenOneFirst()
        {
            // Produces "DB" followed by the first 8 hex digits in upper case, unique per run so
            // that Single below matches exactly one service.
            string instance = "DB" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            // The folder is placed beside the program, where publish's DBServices looks for
            // service instances.
            string servicePath = Path.Combine(ServiceUtils.CurrentPath(), instance);
            Directory.CreateDirectory(servicePath);
            try
            {
                // Laid out from 033's output: its settings file names the platform the publish lists.
                File.Copy(Path.Combine(ServiceUtils.CurrentPath(), "Hosts", "033", "CyriRen.Atlas.DBWindowsService.exe.config"), Path.Combine(servicePath, "CyriRen.Atlas.DBWindowsService.exe.config"));
                var output = new List<string>();
                Messenger.Default.Register<string>(this, Constants.MessageToken.AppendToOutput, output.Add);
                PublishViewModel publish = ViewModelLocator.PublishViewModelStatic;
                // Single fails if no service, or more than one, has this path.
                ServerConfig service = publish.DBServices.Single(config => config.ServicePath == servicePath);
                // Answers the selection request with only the service laid out here.
                Messenger.Default.Register<NotificationMessageAction<IList<object>>>(this, Constants.MessageToken.GetSelectedDBServices,
                    callback => callback.Execute(new List<object> { service }));

                publish.PublishCommand.Execute(null);

                Assert.Contains(output, line => line.EndsWith("updating service 'Default'"));
                // Exactly one error is expected, so any further failure during publish changes the
                // count and fails the test.
                Assert.IsType<NotImplementedException>(Assert.Single(_errors));
            }
            finally
            {
                // This folder lies outside _folder, so Dispose would not remove it; finally
                // deletes it even when an assertion fails.
                Directory.Delete(servicePath, true);
            }
        }
    }
}
