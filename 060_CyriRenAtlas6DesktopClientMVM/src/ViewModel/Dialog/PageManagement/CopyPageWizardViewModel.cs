/*
 * Drives a wizard that copies a page into another project chosen by the user. The constructor
 * installs a project-listing screen as the first, active wizard item. That screen calls
 * OnProjectSelected, which records the target, trims the wizard back to the listing screen, clones
 * the page and shows a contents screen. Applying that screen runs CopyPagesIntoProject with the
 * chosen nodes, the target, a query-save function bound to the target project, and the apply
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using Telerik.Windows.Controls;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog.PageManagement
{
    public class CopyPageWizardViewModel : WizardViewModelBase, IProjectListingCallback
    {
        private readonly AddInImpl.AddInCore _addInCore;

        private Page _pageToCopy;

        private readonly Action<IWorkspace, Project> _applyCallback;

        private Project _selectedProject;
        private IWorkspace _selectedProjectWorkspace;

        public CopyPageWizardViewModel(IAtlasController atlas, AddInImpl.AddInCore addInCore, IWorkspace sourceProjectWorkspace, Project sourceProject, 
            Page pageToCopy, Action<IWorkspace, Project> applyCallback, ISimpleIoc ioc, Action<IWorkspace, Project> saveCallback)
            : base(atlas, sourceProject, saveCallback)
        {
            _addInCore = addInCore;
            _pageToCopy = pageToCopy;
            _applyCallback = applyCallback;
            // This is set before the ProjectListingViewModel below is created, because that
            // constructor reads SourceWorkspace through this callback to choose its starting
            // workspace.
            SourceWorkspace = sourceProjectWorkspace;

            // Populate the first screen of the wizard
            var listViewModel = new ProjectListingViewModel(this, atlas, ioc);
            // The screen's Next action is the listing's own command, which stays disabled until a
            // project is selected and then calls OnProjectSelected.
            var item = new WizardItem { Title = AtlasLabel.Instance.SelectPresentation, Content = listViewModel, NextCommand = listViewModel.NextCommand };
            Wizard.Items.Add(item);
            Wizard.SetActive(item, false);
        }
        
        public void OnProjectSelected(IWorkspace projectWorkspace, Project selectedProject)
        {
            _selectedProjectWorkspace = projectWorkspace;
            _selectedProject = selectedProject;

            // The listing screen is found by its content type; First throws if no such screen is
            // present.
            Wizard.PopAfterItem(Wizard.Items.First(item => item.Content is ProjectListingViewModel));

            // The field is replaced by the clone, so a second selection clones the previous clone
            // rather than the page originally passed in.
            _pageToCopy = ClonePage(_pageToCopy);

            ShowContentsToCopyWizard(new List<Page>{_pageToCopy}, OnApplyCallback);
        }


        public IWorkspace SourceWorkspace { get; private set; }

        private void OnApplyCallback(IList<NodeViewModel> nodeList)
        {
            // The SaveQuery passed here is the two-argument overload below, which binds the
            // selected target project.
            CopyPagesIntoProject(nodeList, _selectedProjectWorkspace, _selectedProject, SaveQuery, _applyCallback);
        }
        
        /// <summary>
        /// The query is saved against the selected target project, not the source project given to
        /// the base class.
        /// </summary>
        private void SaveQuery(string id, ClientQuery clientQuery)
        {
            SaveQuery(id, clientQuery, _selectedProject);
        }
    }
}
