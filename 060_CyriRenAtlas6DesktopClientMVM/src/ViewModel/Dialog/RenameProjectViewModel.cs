/*
 * Backs the rename-project dialog. FileName starts as the project's current name. Apply passes the
 * edited name to the callback and raises CloseRequest. Apply is enabled only for a non-empty name
 * that differs from the current name, ignoring case, and that passes
 * Workspace.IsValidProjectTitle.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog
{
    public class RenameProjectViewModel : ViewModelBase, IViewModelDialog
    {
        #region Private fields

        private readonly Project _projectViewModel;
        private readonly Action<string> _applyCallback;
        private string _fileName;

        #endregion

        #region Public events

        public event Action CloseRequest;

        #endregion


        public RenameProjectViewModel(Project projectViewModel, Action<string> applyCallback)
        {
            _projectViewModel = projectViewModel;
            _applyCallback = applyCallback;
            // Because the seeded name matches the current one, Apply starts disabled; changing
            // "Report" to "report" also keeps it disabled under the case-insensitive check.
            FileName = projectViewModel.Name;
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            // Set raises PropertyChanged only when the value differs.
            set { Set(() => FileName, ref _fileName, value); }
        }

        public RelayCommand ApplyCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    _applyCallback(FileName);

                    if (CloseRequest != null)
                        CloseRequest();
                },
                    () =>
                    {
                        var projectName = FileName;
                        return !string.IsNullOrEmpty(FileName) &&
                               !FileName.Equals(_projectViewModel.Name, StringComparison.InvariantCultureIgnoreCase) &&
                               Workspace.IsValidProjectTitle(projectName);
                    }
                );
            }
        }

        public static RenameProjectViewModel SampleViewModel
        {
            get
            {
                // Design-time sample with a fixed name and a callback that does nothing.
                return new RenameProjectViewModel(new Project()
                    {
                        Name = "File name"
                    }, str => { });
            }
        }
    }
}
