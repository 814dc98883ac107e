/*
 * Drives the "Manage Drill Downs" popup: AddDrillDown opens a context selector in a navigation
 * stack, and the selector calls back into this class with the chosen context. Choosing a context
 * or a new project name records it as WorkingContext and pushes a project-snippet selector. Apply
 * then attaches the chosen project to WorkingContext and closes the dialog. Every change to a
 * context is reported to the IAddDrillDownWizardCallback, which also shows the popup.
 */
using System;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public class AddDrillDownWizard : IDrillDownSelector, IDrillDownContextSelectorCallback
    {
        private const string DefaultSideBarProjectName = "Sidebar";
        private const string NoColumnSelectedLabel = "All columns";

        public AddDrillDownWizard(IAtlasController atlas, SelectionContext selection, IAddDrillDownWizardCallback callback)
        {
            Atlas = atlas;
            Selection = selection;
            Callback = callback;

            // One navigation stack serves the wizard for its whole lifetime, and the dialog
            // parameter is built around it.
            Navigation = new Navigation();

            DialogParameter = ShowDialogParameter.CreateWindow(Navigation)
                .SetTitle("Manage Drill Downs")
                .SetHeight(ShowDialogParameter.Height600);
        }

        private ShowDialogParameter DialogParameter { get; set; }

        private IAtlasController Atlas { get; set; }

        private SelectionContext Selection { get; set; }

        /// <summary>
        /// Set by each selector callback before it acts; Apply and ShowProjectSnippetsSelector read
        /// it and need it to be non-null.
        /// </summary>
        private ContextInfo WorkingContext { get; set; }

        private IAddDrillDownWizardCallback Callback { get; set; }

        private Navigation Navigation { get; set; }

        public void AddDrillDown()
        {
            // Without a selection that allows adding, nothing is pushed and no popup opens.
            if ((Selection != null) && Selection.CanAddDrillDown)
            {
                Navigation.PopUntilContent(Navigation.Active);

                var drillDownSelector = new DrillDownContextSelectorViewModel(Atlas, this, Selection.GetIsFormulaDrillDown(Atlas));
                drillDownSelector.LoadSelection(Selection);
                drillDownSelector.BackCommand = Navigation.BackCommand;

                Navigation.Push(drillDownSelector);
                Navigation.SetActive(drillDownSelector, false);

                Callback.ShowPopup(DialogParameter);
            }
        }

        private void ShowProjectSnippetsSelector(string projectName)
        {
            string selectedContextLabel;
            // Query-level contexts have no column to name, so the label reads "All columns";
            // column, series and name levels show the context's own title.
            switch (WorkingContext.Level)
            {
                case ContextLevel.Query:
                    selectedContextLabel = NoColumnSelectedLabel;
                    break;
                default:
                    selectedContextLabel = WorkingContext.Title;
                    break;
            }

            var drillDownContainer = new DrillDownSelectorContainerViewModel(Atlas, this)
            {
                ProjectName = projectName,
                BackCommand = Navigation.BackCommand,
                SelectedContextLabel = selectedContextLabel
            };

            Navigation.PopUntilContent(Navigation.Active);
            Navigation.Push(drillDownContainer);
            Navigation.SetActive(drillDownContainer, false);
        }

        /// <summary>
        /// Replaces the context's drill-down list with a single dataview for the project, then
        /// notifies the callback.
        /// </summary>
        private void SetContextDrillDown(ContextInfo context, Project project)
        {
            context.UpdateDrillDown(project);
            Callback.AddDrillDownToContext(context);
        }

        public void ShowPopup(ShowDialogParameter parameter)
        {
            Callback.ShowPopup(parameter);
        }

        /// <summary>
        /// Depends on a prior OnContextSelected, OnNewDrillDownProject or OnSetDrillDownProject
        /// call having set WorkingContext.
        /// </summary>
        void IDrillDownSelector.Apply(Project project)
        {
            SetContextDrillDown(WorkingContext, project);

            DialogParameter.Close();
        }

        void IDrillDownSelector.ShowDesigner(Project project, Action<Project> applyCallback)
        {
            // Opens the desktop client's edit dialog on its first page for the project, handing
            // applyCallback through as its apply action.
            var options = DesktopClientStartOptions.CreateEditDialog();
            options.ActivePageIndex = 0;
            options.Project = project;
            options.ApplyCallback = applyCallback;
            Atlas.AtlasAddIn.StartDesktopClient(options);
        }

        /// <summary>
        /// Unlike Apply, this attaches the project immediately and leaves the dialog open.
        /// </summary>
        public void OnSetDrillDownProject(ContextInfo context, Project project)
        {
            WorkingContext = context;
            SetContextDrillDown(context, project);
        }

        public void RemoveDrillDown(ContextInfo context)
        {
            context.RemoveDrillDown();
            Callback.OnContextDrillDownRemoved(context);
        }

        public void OnNewDrillDownProject(ContextInfo context, string projectName)
        {
            WorkingContext = context;
            ShowProjectSnippetsSelector(projectName);
        }

        /// <summary>
        /// Differs from OnNewDrillDownProject only in using the fixed "Sidebar" project name.
        /// </summary>
        public void OnContextSelected(ContextInfo context)
        {
            WorkingContext = context;
            ShowProjectSnippetsSelector(DefaultSideBarProjectName);
        }
    }
}
