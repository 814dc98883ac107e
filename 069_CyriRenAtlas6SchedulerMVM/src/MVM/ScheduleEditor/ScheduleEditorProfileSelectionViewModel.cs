/*
 * Backs the profile and output-location part of the schedule editor: it lists the scheduler's run
 * profiles, tracks the chosen one and edits an optional custom output location for one refresh
 * job. The constructor copies the job's profile, custom-location flag and location into its own
 * state, so edits stay here until ApplyChanges writes them back to a job. GetError is the check
 * that reports a missing profile or an invalid custom location, and ManageProfilesCommand hands
 * control to the scheduler's profile manager, then reloads the list. Cleanup also cleans up the
 * owned location editor.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Scheduler.MVM.MVM.SaveLocationEditor;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler.Job;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.ScheduleEditor
{
    public class ScheduleEditorProfileSelectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Takes the currently selected profile and returns the profile to select once managing is
        /// done.
        /// </summary>
        private delegate RunProfileViewModel ManageProfilesDelegate(RunProfileViewModel selectedProfile);
        private RunProfileViewModel _selectedProfile;
        private bool _isCustomOutputLocation;
        public ObservableCollection<RunProfileViewModel> AvailableProfiles { get; }
            = new ObservableCollection<RunProfileViewModel>();
        private ScheduleEditorProfileSelectionViewModel(IViewService viewService,
            RefreshJobViewModel job,
            RunProfileCollection profileCollectionSource,
            ManageProfilesDelegate manageProfilesCallback,
            SaveLocationEditorViewModel locationEditor)
        {
            Job = job;
            LocationEditor = locationEditor;
            ViewService = viewService;
            ManageProfilesCallback = manageProfilesCallback;
            ProfileCollectionSource = profileCollectionSource;
            // The list is filled before SelectedProfile is set, so the job's profile is chosen
            // from a populated list.
            LoadAvailableProfiles();
            // The editor gets a fresh location filled from the job's custom location rather than
            // the job's own object; ApplyChanges copies it back.
            var location = new SaveLocationViewModel(new SaveLocation());
            location.CopyFrom(Job.CustomLocation);
            LocationEditor.LoadLocation(location);           
            SelectedProfile = Job.Profile;
            // Written to the field, not the property, so loading does not run the setter, which
            // would overwrite the copied location with the profile's location.
            _isCustomOutputLocation = Job.IsCustomOutputLocation;
        }
        public static ScheduleEditorProfileSelectionViewModel Create(AtlasScheduler scheduler, RefreshJobViewModel job)
        {
            var locationEditor = new SaveLocationEditorViewModel(scheduler);
            return new ScheduleEditorProfileSelectionViewModel(scheduler.ViewService, job, scheduler.Profiles, scheduler.ManageProfiles, locationEditor);
        }
        private void LoadAvailableProfiles()
        {
            // Clearing before refilling lets a reload after managing profiles drop removed
            // profiles as well as add new ones.
            AvailableProfiles.Clear();
            AvailableProfiles.AddRange(ProfileCollectionSource);
        }
        private RunProfileCollection ProfileCollectionSource { get; }
        private RefreshJobViewModel Job { get; }
        public RunProfileViewModel SelectedProfile
        {
            get { return _selectedProfile; }
            set { Set(() => SelectedProfile, ref _selectedProfile, value); }
        }
        public static ScheduleEditorProfileSelectionViewModel Sample
        {
            get { return ScheduleEditorProfileSelectionViewModel.Create(AtlasScheduler.Sample, RefreshJobViewModel.Sample.Workbooks); }
        }
        public bool IsCustomOutputLocation 
        { 
            get { return _isCustomOutputLocation; }
            set 
            {
                // Set returns false when the value is unchanged, so the seeding below runs only on
                // a real change.
                if (Set(() => IsCustomOutputLocation, ref _isCustomOutputLocation, value))
                {
                    if (value && SelectedProfile != null)
                    {
                        // Switching on seeds the editor with the selected profile's location, when
                        // a profile is selected.
                        LocationEditor.Location.CopyFrom(SelectedProfile.Location);
                    }
                }
            }
        }
        public RelayCommand ManageProfilesCommand
        {
            get
            {
                // A new command is built on each read. If the callback throws, the list and
                // selection stay as they were and the error is shown.
                return new RelayCommand(() =>
                {
                    try
                    {
                        var selectedProfile = ManageProfilesCallback(SelectedProfile);
                        LoadAvailableProfiles();
                        // Assigned after the reload so the returned profile is picked from the
                        // refreshed list.
                        SelectedProfile = selectedProfile;
                    }
                    catch (System.Exception exception)
                    {
                        ViewService.ShowError("Failed to manage profiles", exception);
                    }
                });
            }
        }
        private IViewService ViewService { get; }
        private ManageProfilesDelegate ManageProfilesCallback { get; }
        public SaveLocationEditorViewModel LocationEditor { get; }
        public void ApplyChanges(RefreshJobViewModel job)
        {
            job.Profile = SelectedProfile;
            job.IsCustomOutputLocation = IsCustomOutputLocation;
            // With a custom location off, only the flag changes and the job keeps its previous
            // CustomLocation.
            if (IsCustomOutputLocation)
            {
                job.CustomLocation.CopyFrom(LocationEditor.Location);
            }
        }
        public string GetError()
        {
            // Rules are checked in order, so only the first failing one is reported; success is an
            // empty string, not null.
            if (SelectedProfile == null)
            {
                return "Must select a profile";
            }
            if (IsCustomOutputLocation && !LocationEditor.CanApplyChanges())
            {
                return "Custom output location error";
            }
            return "";
        }

        public override void Cleanup()
        {
            base.Cleanup();
            LocationEditor.Cleanup();
        }
    }
}
