/*
 * Drives the save-location part of the profile editor. It holds the SaveLocationViewModel
 * currently shown, offers the folder and file mode choices, and derives which text boxes and copy
 * options are visible. LoadLocation swaps the shown location and moves its PropertyChanged
 * subscription, and any change on that location re-raises the derived properties.
 * RunProfileManagerViewModel calls LoadLocation whenever its working profile changes, listens to
 * this object's PropertyChanged to track modifications, and calls CanApplyChanges before applying
 * a profile.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Scheduler.MVM.DataModels;
using CyriRen.Atlas6.Scheduler.MVM.Scheduler;
using Humanizer;
using Expression=System.Linq.Expressions.Expression;
using Visibility=System.Windows.Visibility;

namespace CyriRen.Atlas6.Scheduler.MVM.MVM.SaveLocationEditor
{
    public class SaveLocationEditorViewModel : ViewModelBase
    {
        private SaveLocationViewModel _location;

        public ObservableCollection<OutputFolderMode> OutputFolderModes { get; } =
            new ObservableCollection<OutputFolderMode>();

        public ObservableCollection<OutputFileMode> OutputFileModes { get; } =
            new ObservableCollection<OutputFileMode>();

        /// <summary>
        /// Two folder modes and three file modes are offered as choices.
        /// </summary>
        public SaveLocationEditorViewModel(AtlasScheduler scheduler)
        {
            Scheduler = scheduler;
            OutputFolderModes.AddRange(new[] {OutputFolderMode.Same, OutputFolderMode.Custom});
            OutputFileModes
                .AddRange(new[] {OutputFileMode.Same, OutputFileMode.Timestamped, OutputFileMode.Custom});
        }

        public SaveLocationViewModel Location
        {
            get => _location;
            set => Set(() => Location, ref _location, value);
        }

        private AtlasScheduler Scheduler { get; }

        /// <summary>
        /// The chosen folder's full path is written to the location, and a null result leaves it
        /// unchanged.
        /// </summary>
        public RelayCommand BrowseOutputFolderCommand => new RelayCommand(() =>
            {
                try
                {
                    var selectedDirInfo = Scheduler.ViewService.OpenFolder();
                    if (selectedDirInfo != null)
                    {
                        Location.OutputFolderName = selectedDirInfo.FullName;
                    }
                }
                catch (Exception ex)
                {
                    ViewService.ShowError("Failed to browse the output folder", ex);
                }
            },
            () => Location != null);

        private IViewService ViewService => Scheduler.ViewService;

        /// <summary>
        /// Removes the handler from the current location before replacing it. A null argument shows
        /// SaveLocationViewModel.Null, which gets no handler, so only real locations raise updates.
        /// Removing and then adding on the new location prevents a double subscription when the
        /// same location is loaded again.
        /// </summary>
        public void LoadLocation(SaveLocationViewModel location)
        {
            PropertyChangedEventManager.RemoveHandler(Location, OnLocationPropertyChanged, string.Empty);
            Location = location ?? SaveLocationViewModel.Null;

            if (location != null)
            {
                PropertyChangedEventManager.RemoveHandler(location, OnLocationPropertyChanged, string.Empty);
                PropertyChangedEventManager.AddHandler(location, OnLocationPropertyChanged, string.Empty);
            }

            InvalidateViewBinding();
        }

        public override void Cleanup()
        {
            if (Location != null)
            {
                PropertyChangedEventManager.RemoveHandler(Location, OnLocationPropertyChanged, string.Empty);
            }
        }

        private void OnLocationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvalidateViewBinding();
        }

        /// <summary>
        /// Visible only when the location does not replace the file and the folder mode is Custom.
        /// The file-format box below follows the same rule with the file mode.
        /// </summary>
        public Visibility OutputFolderTextBoxVisibility
        {
            get
            {
                if (Location == null)
                {
                    return Visibility.Collapsed;
                }

                if (!Location.IsReplaceFile &&
                    Location.FolderNameMode == OutputFolderMode.Custom)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility OutputFileFormatTextBoxVisibility
        {
            get
            {
                if (Location == null)
                {
                    return Visibility.Collapsed;
                }

                if (!Location.IsReplaceFile &&
                    Location.FileNameMode == OutputFileMode.Custom)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The copy options are shown whenever the location does not replace the original file.
        /// </summary>
        public Visibility CopyOptionsVisibility
        {
            get
            {
                if (!Location.IsReplaceFile)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Raising with a null name tells bindings that every property changed. The three
        /// visibility properties are then also raised by name.
        /// </summary>
        private void InvalidateViewBinding()
        {
            RaisePropertyChanged((string)null);
            RaisePropertyChanged(() => OutputFileFormatTextBoxVisibility);
            RaisePropertyChanged(() => OutputFolderTextBoxVisibility);
            RaisePropertyChanged(() => CopyOptionsVisibility);
        }

        /// <summary>
        /// Replacing the file needs no further settings, so validation passes. Otherwise every rule
        /// is checked, and each failure calls SetError. Keeping both modes at Same is rejected, a
        /// Custom file mode needs a file name, and a Custom folder mode needs a folder. For
        /// example, a Custom file mode with an empty name and a Same folder mode fails only the
        /// second rule.
        /// </summary>
        public bool CanApplyChanges()
        {
            var result = true;
            if (!Location.IsReplaceFile)
            {
                if (Location.FileNameMode == OutputFileMode.Same
                    && Location.FolderNameMode == OutputFolderMode.Same)
                {
                    Location.SetError("Either custom output folder or file name must be specified");
                    result = false;
                }

                if (Location.FileNameMode == OutputFileMode.Custom
                    && string.IsNullOrEmpty(Location.OutputFileName))
                {
                    Location.SetError("Custom output file name must be specified");
                    result = false;
                }

                if (Location.FolderNameMode == OutputFolderMode.Custom
                    && string.IsNullOrEmpty(Location.OutputFolderName))
                {
                    Location.SetError("Custom output folder must be specified");
                    result = false;
                }
            }

            return result;
        }
    }
}
