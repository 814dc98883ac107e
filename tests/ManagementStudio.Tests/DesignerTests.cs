/*
 * Drives the database designer through its view models, as a user would. Each test builds a
 * project from the sample LLBLGen project into its own temp folder, which Dispose deletes. Dialogs
 * are answered by registering on the messenger for the token the view model sends and
 * unregistering right after the command runs. The tests cover saving labels, keeping filtered-out
 * default report fields and refusing a project whose LLBLGen file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyriRen.Atlas6.Designer.DB.MVM;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Wizard;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace ManagementStudio.Tests
{
    /// <summary>The DB designer's jobs through its wizard and editor view models, and its command line.</summary>
    public class DesignerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "atlas6-designer-" + Guid.NewGuid().ToString("N"));
        private static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AtlasDB");

        public DesignerTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a folder that is still locked does not fail the
            // test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void NewProjectFromTheLlblGenProjectIsEditedAndSaved()
        {
            // New Atlas project (the wizard's "New Atlas project" dialog).
            var projectProperties = new ProjectProperties();
            var newProject = new NewAtlasProjectViewModel(projectProperties)
            {
                LlblGenProjectFilename = Path.Combine(Sample, "AtlasDB.llblgenproj"),
                AtlasProjectFilename = Path.Combine(_folder, "Sales.atlasproj")
            };
            bool closed = false;
            // The dialog-close message carries true when OK succeeded, and the handler records it.
            Messenger.Default.Register<bool>(this, CyriRen.Atlas6.Designer.DB.MVM.Constants.MessageToken.DIALOG_CLOSE, ok => closed = ok);
            newProject.OkCommand.Execute(null);
            // The handler is unregistered at once because Messenger.Default is shared across the
            // process, and a leftover handler would catch other tests' messages.
            Messenger.Default.Unregister(this);
            Assert.True(closed);
            Assert.True(File.Exists(projectProperties.LabelsLocation));
            Assert.NotEmpty(projectProperties.EntityDefinitionList);

            // Edit in the DB designer: a label on an entity and on one of its fields.
            var editor = new DbConfigEditorViewModel(null, projectProperties);
            var entity = editor.ProjectExplorerVm.EntityContainerViewModel.EntDefViewModelList.First();
            var field = entity.FieldsContainerViewModel.FieldViewModelList.First();
            entity.Label = new Label { LabelId = "@SAL1", LabelValue = "Sales entity" };
            field.Label = new Label { LabelId = "@SAL2", LabelValue = "Sales field" };
            editor.SaveCommand.Execute(null);

            IList<string> warnings;
            // Loading the saved file back shows the labels reached disk, not only the view models.
            var saved = FileIO.LoadProjectProperties(projectProperties.AtlasProjectFileName, out warnings);
            var savedEntity = saved.EntityDefinitionList.Single(e => e.Name == entity.Name);
            Assert.Equal("@SAL1", savedEntity.Label.LabelId);
            Assert.Equal("@SAL2", savedEntity.Fields.Single(f => f.Name == field.Name).Label.LabelId);
            editor.Cleanup();
        }

        [Fact]
        public void EditingTheDefaultReportFieldsUnderAFilterKeepsTheHiddenOnes()
        {
            var projectProperties = new ProjectProperties();
            new NewAtlasProjectViewModel(projectProperties)
            {
                LlblGenProjectFilename = Path.Combine(Sample, "AtlasDB.llblgenproj"),
                AtlasProjectFilename = Path.Combine(_folder, "Sales.atlasproj")
            }.OkCommand.Execute(null);
            var editor = new DbConfigEditorViewModel(null, projectProperties);
            // The entity needs at least two fields, one to stay shown and one to be hidden by the
            // filter.
            var entity = editor.ProjectExplorerVm.EntityContainerViewModel.EntDefViewModelList.First(e => e.FieldsContainerViewModel.FieldViewModelList.Count > 1);
            var shown = entity.FieldsContainerViewModel.FieldViewModelList.First();
            // The hidden field's name must not contain the shown field's name, so filtering on the
            // shown name hides it.
            var hidden = entity.FieldsContainerViewModel.FieldViewModelList.First(f => !f.Name.ToLower().Contains(shown.Name.ToLower()));
            var defaults = entity.DefaultReportFieldsContainerViewModel;
            defaults.Clear();
            defaults.Add(shown);
            defaults.Add(hidden);
            defaults.FilterOn(shown.Name.ToLower());

            // The field selector is closed with the fields it was given still ticked.
            Messenger.Default.Register<AtlasNotificationMessageAction<IList<FieldViewModel>, IList<FieldViewModel>>>(this,
                CyriRen.Atlas6.Designer.DB.MVM.Constants.MessageToken.AddRemoveDefaultReportFields, msg => msg.Execute(msg.Content));
            defaults.AddRemoveFieldsCommand.Execute(null);
            Messenger.Default.Unregister(this);

            // Both fields remain in their original order, so the selector does not drop the field
            // the filter hid.
            Assert.Equal(new[] { shown, hidden }, defaults.FieldViewModelList);
            editor.Cleanup();
        }

        [Fact]
        public void AProjectWhoseLlblGenProjectIsMissingIsNotLoadedAsOneWithoutEntities()
        {
            // the Atlas project alone, without the LLBLGen project it names beside it
            string project = Path.Combine(_folder, "AtlasDB.atlasproj");
            File.Copy(Path.Combine(Sample, "AtlasDB.atlasproj"), project);

            IList<string> warnings;
            // LoadProjectProperties returns null for such a project instead of a project with no
            // entities.
            Assert.Null(FileIO.LoadProjectProperties(project, out warnings));
        }

    }
}
