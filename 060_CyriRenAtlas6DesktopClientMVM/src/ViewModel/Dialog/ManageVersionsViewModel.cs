/*
 * Backs a dialog where the user marks project versions for deletion and exports a single version.
 * The constructor copies the incoming versions into an observable list that the view binds to.
 * DeleteVersionCommand moves the selected version from that list into a pending-delete list.
 * ApplyCommand passes the pending list to the apply callback and then raises CloseRequest.
 * Removals stay inside this view model until Apply runs. ExportCommand hands the selected version
 * straight to the export callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog
{
    public class ManageVersionsViewModel : ViewModelBase, IViewModelDialog
    {
        #region Private fields

        private readonly Action<IEnumerable<ProjectVersion>> _applyCallback;
        private readonly Action<ProjectVersion> _exportCallback;
        private readonly ObservableCollection<ProjectVersion> _projectVersions = new ObservableCollection<ProjectVersion>();
        /// <summary>
        /// Holds the versions removed from the visible list so Apply can report them; if the dialog
        /// closes without Apply, the callback never receives them.
        /// </summary>
        private readonly IList<ProjectVersion> _projectVersionsToDelete = new List<ProjectVersion>();

        #endregion

        #region Public events

        public event Action CloseRequest;

        #endregion

        public ManageVersionsViewModel(IEnumerable<ProjectVersion> projectVersions, Action<IEnumerable<ProjectVersion>> applyCallback, Action<ProjectVersion> exportCallback)
        {
            // A null sequence leaves the list empty instead of throwing.
            if (projectVersions != null)
            {
                foreach (var projectVersion in projectVersions)
                {
                    _projectVersions.Add(projectVersion);
                }
            }
            _applyCallback = applyCallback;
            _exportCallback = exportCallback;

        }

        public ObservableCollection<ProjectVersion> ProjectVersions
        {
            get { return _projectVersions; }
        }

        public ProjectVersion SelectedItem { get; set; }

        public RelayCommand ExportCommand
        {
            get
            {
                // A new command is built on each read; its CanExecute keeps Export disabled until
                // a version is selected.
                return new RelayCommand(() =>
                {
                    _exportCallback(SelectedItem);
                },
                    () => SelectedItem != null
                );
            }
        }
        public RelayCommand DeleteVersionCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Delete has no CanExecute, so it is always enabled; this check turns a click
                    // with nothing selected into a no-op.
                    if (SelectedItem != null)
                    {
                        _projectVersionsToDelete.Add(SelectedItem);
                        // Removing from the ObservableCollection notifies the bound list, so the
                        // version disappears from view at once.
                        ProjectVersions.Remove(SelectedItem);
                    }
                });
            }
        }

        public RelayCommand ApplyCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The pending list object itself is passed, not a copy, and it is empty if
                    // nothing was deleted.
                    _applyCallback(_projectVersionsToDelete);

                    if (CloseRequest != null)
                        CloseRequest();
                });
            }
        }

    }
}
