/*
 * Backs a profile manager dialog that edits scheduler run profiles through a detached working
 * copy. Selecting a profile copies it into WorkingProfile. Edits there, and in the shared
 * SaveLocationEditorViewModel that shows its Location, fire PropertyChanged handlers that compare
 * the copy with the selection and set IsModified on both. Apply copies the working profile back
 * into the selection, adds it to the scheduler's RunProfileCollection if it is absent, and calls
 * the save callback. Create, copy, delete, discard and drag-reorder keep WorkingProfilesCollection
 * and the scheduler collection in step. Created or copied profiles stay marked IsNew and live only
 * in the working list until applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.MVM.SaveLocationEditor;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;
using Humanizer;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ProfileManager
{
    public class RunProfileManagerViewModel : ViewModelBase
    {
        public static string DRAG_KEY = "DRAG_PROFILE";

        private RunProfileViewModel _workingProfile;
        private RunProfileViewModel _selectedProfile;
        private ObservableCollection<RunProfileViewModel> _workingProfilesCollection;

        /// <summary>
        /// A null saveChangesCallback is replaced by a no-op so the commands can invoke it without
        /// checks. The working list is filled from the scheduler's profiles before LoadProfile
        /// picks a selection from it.
        /// </summary>
        public RunProfileManagerViewModel(
            ShowDialogParameter dialogParameter,
            SchedulerIO io,
            IViewService viewService, 
            RunProfileViewModel selectedProfile, 
            RunProfileCollection profiles, 
            Func<IEnumerable<RefreshJobViewModel>> getScheduledJobs, 
            bool isDeveloperMode, 
            HelpViewModel help, 
            Func<bool> resetFactorySettings, 
            SaveLocationEditorViewModel saveLocationEditor,
            Action saveChangesCallback)
        {
            SaveChangesCallback = saveChangesCallback ?? (() => { });
            Help = help;
            ResetFactorySettings = resetFactorySettings;
            IsDeveloperMode = isDeveloperMode;
            ViewService = viewService;
            DialogParameter = dialogParameter;
            IO = io;
            LocationEditor = saveLocationEditor;
            SchedulerProfileCollection = profiles;
            GetScheduledJobs = getScheduledJobs;
            WorkingProfilesCollection = new ObservableCollection<RunProfileViewModel>();
            WorkingProfilesCollection.AddRange(profiles);
            LoadProfile(selectedProfile);
        }

        private Action SaveChangesCallback { get; }

        public HelpViewModel Help { get; }

        private Func<bool> ResetFactorySettings { get; }

        /// <summary>
        /// Selects the given profile if it is in the working list, otherwise the first entry, or
        /// null when the list is empty. Clearing WorkingProfile first makes the SelectedProfile
        /// setter build a fresh working copy.
        /// </summary>
        private void LoadProfile(RunProfileViewModel profile)
        {
            WorkingProfile = null;
            SelectedProfile = profile != null && WorkingProfilesCollection.Contains(profile)
                ? profile
                : WorkingProfilesCollection.FirstOrDefault();
            if (SelectedProfile != null && WorkingProfile != null)
            {
                SelectedProfile.IsModified = WorkingProfile.IsModified = false;
            }
        }

        public SaveLocationEditorViewModel LocationEditor { get; }

        private ShowDialogParameter DialogParameter { get; set; }

        private SchedulerIO IO { get; }

        public bool IsDeveloperMode { get; }

        /// <summary>
        /// Sets IsModified on both the selection and the working copy whenever AreEqual reports a
        /// difference. It assumes WorkingProfile is non-null whenever SelectedProfile is.
        /// </summary>
        private void UpdateModifiedFlags()
        {
            if (SelectedProfile != null)
            {
                var modified = !SelectedProfile.AreEqual(WorkingProfile);
                SelectedProfile.IsModified = modified;
                WorkingProfile.IsModified = modified;
            }
        }

        private RunProfileCollection SchedulerProfileCollection { get; }

        private Func<IEnumerable<RefreshJobViewModel>> GetScheduledJobs { get; }

        public ObservableCollection<RunProfileViewModel> WorkingProfilesCollection
        {
            get => _workingProfilesCollection;
            set => Set(() => WorkingProfilesCollection, ref _workingProfilesCollection, value);
        }

        /// <summary>
        /// Assigning this property goes through LoadWorkingProfile, which rewires change tracking
        /// instead of only storing the value.
        /// </summary>
        public RunProfileViewModel WorkingProfile
        {
            get => _workingProfile;
            set => LoadWorkingProfile(value);
        }

        /// <summary>
        /// Detaches the handlers from the old copy, stores the new one, attaches handlers and
        /// recomputes the flags, then points the location editor at the new copy's Location. A null
        /// value leaves the handlers detached and passes null to the editor.
        /// </summary>
        private void LoadWorkingProfile(RunProfileViewModel value)
        {
            var prev = WorkingProfile;
            if (prev != null)
            {
                UnregisterProfileChangedEvents(prev);
            }

            var current = value;
            Set(() => WorkingProfile, ref _workingProfile, current);
            if (current != null)
            {
                RegisterProfileChangedEvents(current);
                UpdateModifiedFlags();
            }

            LocationEditor.LoadLocation(current?.Location);
        }

        private void UnregisterProfileChangedEvents(RunProfileViewModel profile)
        {
            PropertyChangedEventManager.RemoveHandler(profile, OnWorkingProfileSettingsChanged, string.Empty);
            PropertyChangedEventManager.RemoveHandler(LocationEditor, OnWorkingProfileSettingsChanged, string.Empty);
        }

        /// <summary>
        /// Removing first keeps a repeated registration from adding a second handler. The empty
        /// property name subscribes to every property change. The location editor is watched too,
        /// so edits to the save location also update IsModified.
        /// </summary>
        private void RegisterProfileChangedEvents(RunProfileViewModel profile)
        {
            UnregisterProfileChangedEvents(profile);
            PropertyChangedEventManager.AddHandler(profile, OnWorkingProfileSettingsChanged, string.Empty);
            PropertyChangedEventManager.AddHandler(LocationEditor, OnWorkingProfileSettingsChanged, string.Empty);
        }
        
        private void OnWorkingProfileSettingsChanged(object sender, EventArgs e)
        {
            UpdateModifiedFlags();
        }

        /// <summary>
        /// The body runs only when the value actually changes. A non-null selection is copied into
        /// the working profile, which is created on first use, and both flags are reset. A null
        /// selection drops the working profile. The previous selection loses its modified flag. If
        /// it was still IsNew, meaning it was never applied, it is removed from the working list,
        /// so moving away from an unapplied new profile discards it.
        /// </summary>
        public RunProfileViewModel SelectedProfile
        {
            get => _selectedProfile;
            set
            {
                var previous = _selectedProfile;
                if (Set(() => SelectedProfile, ref _selectedProfile, value))
                {
                    if (value != null)
                    {
                        if (WorkingProfile == null)
                        {
                            WorkingProfile = new RunProfileViewModel();
                        }

                        WorkingProfile.CopyFrom(value);
                        SelectedProfile.IsModified = WorkingProfile.IsModified = false;
                    }
                    else
                    {
                        WorkingProfile = null;
                    }

                    if (previous != null)
                    {
                        previous.IsModified = false;

                        if (previous.IsNew)
                        {
                            WorkingProfilesCollection.Remove(previous);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Design-time instance built from the scheduler's sample data, with the dialog parameter,
        /// IO, help and reset delegate left null.
        /// </summary>
        public static RunProfileManagerViewModel Sample
        {
            get
            {
                var scheduler = AtlasScheduler.Sample;
                var vm = new RunProfileManagerViewModel(null, null, scheduler.ViewService, RunProfileViewModel.Sample,
                    scheduler.Profiles,
                    () => scheduler.ScheduledJobs,
                    true,
                    null,
                    null,
                    new SaveLocationEditorViewModel(scheduler), null);
                // The sample collection is appended after the constructor has already copied
                // scheduler.Profiles into the list.
                vm.WorkingProfilesCollection.AddRange(RunProfileCollection.Sample);
                return vm;
            }
        }

        public RelayCommand CreateNewProfileCommand => new RelayCommand(() =>
        {
            try
            {
                var newProfile = new RunProfileViewModel {Title = "New Profile"};
                newProfile.IsNew = true;
                WorkingProfilesCollection.Add(newProfile);
                SelectedProfile = newProfile;
                // The flags are raised only after selecting, because the SelectedProfile setter
                // clears IsModified. Marking both copies modified and new keeps Apply and Discard
                // enabled until the user acts.
                SelectedProfile.IsModified = WorkingProfile.IsModified = true;
                SelectedProfile.IsNew = WorkingProfile.IsNew = true;
            }
            catch (Exception ex)
            {
                ViewService.ShowError("Failed to create a new profile", ex);
            }
        });

        public RelayCommand CopyProfileCommand => new RelayCommand(() =>
            {
                try
                {
                    var prototypeTitle = SelectedProfile.Title;
                    var newTitle = prototypeTitle;
                    var appendNumber = 1;
                    // Each candidate is built from the original title. With Daily and Daily_1
                    // taken, the loop tries Daily, then Daily_1, and settles on Daily_2.
                    while (WorkingProfilesCollection.Any(profile => profile.Title.Equals(newTitle)))
                    {
                        newTitle = $"{prototypeTitle}_{appendNumber++}";
                    }

                    var newProfile = new RunProfileViewModel();
                    newProfile.CopyFrom(SelectedProfile);
                    // The copy gets a fresh Id from RunProfile.NewId so that it is distinct from
                    // its source.
                    newProfile.Id = RunProfile.NewId();
                    newProfile.Title = newTitle;
                    WorkingProfilesCollection.Add(newProfile);
                    SelectedProfile = newProfile;
                    SelectedProfile.IsModified = WorkingProfile.IsModified = true;
                    SelectedProfile.IsNew = WorkingProfile.IsNew = true;
                }
                catch (Exception ex)
                {
                    ViewService.ShowError("Failed to copy profile", ex);
                }
            },
            () => SelectedProfile != null && !SelectedProfile.IsModified);

        private IViewService ViewService { get; }

        public RelayCommand ApplyChangesCommand => new RelayCommand(() =>
            {
                try
                {
                    // When validation fails the profile stays unchanged, and the errors are shown
                    // on the title and location.
                    if (!CanApplyChanges())
                    {
                        return;
                    }

                    SelectedProfile.CopyFrom(WorkingProfile);
                    SelectedProfile.IsModified = false;
                    SelectedProfile.IsNew = false;
                    WorkingProfile.IsModified = false;
                    WorkingProfile.IsNew = false;

                    // A profile that was new is added to the scheduler collection only at this
                    // point, at its end.
                    if (!SchedulerProfileCollection.Contains(SelectedProfile))
                    {
                        SchedulerProfileCollection.Add(SelectedProfile);
                    }

                    SaveChangesCallback.Invoke();
                }
                catch (Exception ex)
                {
                    ViewService.ShowError("Failed to apply changes", ex);
                }
            },
            CanExecuteApplyChangesCommand);

        /// <summary>
        /// Every check runs rather than stopping at the first, so all errors appear at once. The
        /// duplicate-title test applies only when the title was changed. Renaming Daily to an
        /// existing Weekly fails, while keeping Daily does not match against itself.
        /// </summary>
        private bool CanApplyChanges()
        {
            bool result = true;
            if (string.IsNullOrWhiteSpace(WorkingProfile.Title))
            {
                WorkingProfile.SetTitleError("Title cannot be empty");
                result = false;
            }

            if (!string.Equals(WorkingProfile.Title, SelectedProfile.Title))
            {
                if (WorkingProfilesCollection.Select(p => p.Title).Contains(WorkingProfile.Title))
                {
                    WorkingProfile.SetTitleError("Title already exists");
                    result = false;
                }
            }

            if (!LocationEditor.CanApplyChanges())
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Apply is enabled while the selection has unsaved edits or has never been applied.
        /// </summary>
        private bool CanExecuteApplyChangesCommand()
        {
            if (WorkingProfile == null || SelectedProfile == null)
            {
                return false;
            }

            return SelectedProfile.IsModified || SelectedProfile.IsNew;
        }

        public RelayCommand DiscardChangesCommand => new RelayCommand(() =>
            {
                try
                {
                    var selected = SelectedProfile;
                    // A new profile has nothing to revert to, so it is dropped from both lists and
                    // the first remaining profile is selected. Otherwise the selection's stored
                    // values are copied back into the working copy.
                    if (WorkingProfile.IsNew)
                    {
                        WorkingProfilesCollection.Remove(selected);
                        SchedulerProfileCollection.Remove(selected);
                        SelectedProfile = WorkingProfilesCollection.FirstOrDefault();
                    }
                    else
                    {
                        WorkingProfile.CopyFrom(selected);
                    }
                }
                catch (Exception ex)
                {
                    ViewService.ShowError("Failed to discard changes", ex);
                }
            },
            () => WorkingProfile != null && SelectedProfile != null && (WorkingProfile.IsModified || WorkingProfile.IsNew));

        public RelayCommand DeleteProfileCommand => new RelayCommand(() =>
            {
                try
                {
                    // Collects scheduled jobs whose profile Id matches the selection. Null jobs or
                    // profiles yield a null Id for the comparison.
                    var jobsUsingProfile = GetScheduledJobs().Where(job =>
                            string.Equals(job?.Profile?.Id, SelectedProfile.Id))
                        .ToList();

                    // doDelete ends true only when the user answers No to the confirmation, and
                    // the deletion below runs only while it is false. With no jobs using the
                    // profile, no prompt is shown and the profile is deleted.
                    var doDelete = false;
                    if (jobsUsingProfile.Any())
                    {
                        var jobNames = string.Join("\r\n", jobsUsingProfile.Select(job => $"  - {job.Title}"));

                        doDelete = ViewService.ShowMessageBox(
                                       $"Profile \"{SelectedProfile.Title}\" is in-use.\r\nAre you sure you want to delete this profile?\r\nUsed by:\r\n{jobNames}",
                                       "Confirm delete", System.Windows.MessageBoxButton.YesNo,
                                       System.Windows.MessageBoxImage.Question) ==
                                   System.Windows.MessageBoxResult.No;
                    }

                    if (!doDelete)
                    {
                        // The index is remembered so that the profile sliding into the freed slot
                        // is selected next. Deleting index 1 of three selects the old index 2.
                        // Deleting index 2 of three leaves Count 2, so it falls back to
                        // LastOrDefault, which is null when the list is empty.
                        var selectedIndex = WorkingProfilesCollection.IndexOf(SelectedProfile);
                        var selected = SelectedProfile;
                        WorkingProfilesCollection.Remove(selected);
                        SchedulerProfileCollection.Remove(selected);
                        SelectedProfile = selectedIndex < WorkingProfilesCollection.Count
                            ? WorkingProfilesCollection[selectedIndex]
                            : WorkingProfilesCollection.LastOrDefault();

                        // Jobs that used the deleted profile are left without a profile before
                        // saving.
                        foreach (var job in jobsUsingProfile)
                        {
                            job.Profile = null;
                        }

                        SaveChangesCallback.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    ViewService.ShowError("Failed to delete the selected profile", ex);
                }
            },
            () => SelectedProfile != null);

        public RelayCommand<DragMoveParameter2> DragMoveCommand => new RelayCommand<DragMoveParameter2>(
            (param) =>
            {
                try
                {
                    var selection = SelectedProfile;

                    // Moving an item can clear the bound selection, so the previous selection is
                    // restored afterwards.
                    WorkingProfilesCollection.Move(param.From, param.To);

                    if (SelectedProfile == null)
                    {
                        SelectedProfile = selection;
                    }

                    // The scheduler collection is rebuilt in the new order, leaving out unapplied
                    // new profiles.
                    SchedulerProfileCollection.Clear();
                    SchedulerProfileCollection.AddRange(WorkingProfilesCollection.Where(p => !p.IsNew));
                }
                catch (Exception ex)
                {
                    ViewService.ShowError("Failed to reorder profiles", ex);
                }
            },
            param => param.From >= 0 && param.To >= 0 && param.From != param.To);

        public RelayCommand ResetFactorySettingsCommand => new RelayCommand(() =>
        {
            try
            {
                // The dialog closes only when the reset delegate returns true.
                if (ResetFactorySettings())
                {
                    DialogParameter.Close();
                }
            }
            catch (Exception ex)
            {
                ViewService.ShowError("Failed to reset back to factory settings", ex);
            }
        });

        /// <summary>
        /// Detaches the working profile's handlers and the location editor's subscription.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            UnregisterProfileChangedEvents(WorkingProfile);
            LocationEditor.Cleanup();
        }

        /// <summary>
        /// Each Browse command resolves a directory from SchedulerIO and asks the view service to
        /// open it, reporting any exception in an error dialog.
        /// </summary>
        public RelayCommand BrowseTempFolderCommand => new RelayCommand(() =>
        {
            try
            {
                var tempDir = IO.TempDirectory;
                ViewService.BrowseFolder(tempDir.FullName);
            }
            catch (Exception ex)
            {
                ViewService.ShowError("Unexpected error when browsing temp folder", ex);
            }
        });

        public RelayCommand BrowseProfilesFolderCommand => new RelayCommand(() =>
            {
                try
                {
                    var profilesDirectory = IO.ProfilesDirectory;
                    ViewService.BrowseFolder(profilesDirectory.FullName);
                }
                catch (Exception ex)
                {
                    ViewService.ShowError("Unexpected error when browsing profiles folder", ex);
                }
            });

        public RelayCommand BrowseLogsFolderCommand => new RelayCommand(() =>
        {
            try
            {
                var logsDir = IO.LogsDirectory;
                ViewService.BrowseFolder(logsDir.FullName);
            }
            catch (Exception ex)
            {
                ViewService.ShowError("Unexpected error when browsing logs folder", ex);
            }
        });

        public RelayCommand BrowseSchedulerFolderCommand => new RelayCommand(() =>
        {
            try
            {
                var appDir = IO.GetSchedulerSettingsDirectory();
                ViewService.BrowseFolder(appDir.FullName);
            }
            catch (Exception ex)
            {
                ViewService.ShowError("Unexpected error when browsing application folder", ex);
            }
        });
    }
}
