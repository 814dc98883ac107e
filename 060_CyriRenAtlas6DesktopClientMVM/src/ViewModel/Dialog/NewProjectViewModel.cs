/*
 * Backs a dialog that creates a new project from a name and a project type. Every change to
 * ProjectName reruns validation, which sets an error text and IsProjectNameValid.
 * CreateProjectCommand is enabled by that flag and asks the MainViewModel resolved from the
 * container to add the project. On success it closes the dialog; on failure it shows the error
 * message instead.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CommonServiceLocator;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog
{
	public class NewProjectViewModel : ViewModelBase, IDataErrorInfo
	{
		private readonly IDialogService _dialogService;
		private readonly IWorkspace _workspace;
		private string _projectName;
		private string _projectLocation;
		private ProjectType _projectType;
		private RelayCommand _createProjectCommand;
		private bool _isProjectNameValid;
		private string _projectNameValidationError;

		public NewProjectViewModel(GalaSoft.MvvmLight.Ioc.ISimpleIoc ioc, IDialogService dialogService, IWorkspace workspace)
		{
			Ioc = ioc;
			_dialogService = dialogService;
			_workspace = workspace;

			// Must be assigned before ProjectName, because setting ProjectName runs
			// ValidateProjectName, which searches the name for these characters. Setting the empty
			// name makes the dialog start out invalid, showing "Name cannot be empty".
			InvalidTitleCharacters = Path.GetInvalidPathChars().Concat(Path.GetInvalidFileNameChars()).ToArray();
			ProjectName = string.Empty;
		}

		public char[] InvalidTitleCharacters { get; set; }

		public string ProjectName
		{
			get { return _projectName; }
			set
			{
				Set(() => ProjectName, ref _projectName, value);
				ValidateProjectName(value ?? string.Empty);
			}
		}

		public bool IsProjectNameValid
		{
			get { return _isProjectNameValid; }
			set { Set(() => IsProjectNameValid, ref _isProjectNameValid, value); }
		}

		/// <summary>
		/// Checks run in order: blank name, then any character from InvalidTitleCharacters, then an
		/// existing project file in the workspace. A name that already exists gets the
		/// already-exists text but stays valid, so creation is not blocked.
		/// </summary>
		private void ValidateProjectName(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				ProjectNameValidationError = "Name cannot be empty";
				IsProjectNameValid = false;

			}
			else if (name.IndexOfAny(InvalidTitleCharacters) >= 0)
			{
				ProjectNameValidationError = "Name contains invalid characters";
				IsProjectNameValid = false;
			}
			else if (_workspace.IsProjectFileExists(name))
			{
				ProjectNameValidationError = AtlasLabel.Instance.PresentationTitleAlreadyExists;
				IsProjectNameValid = true;
			}
			else
			{
				ProjectNameValidationError = string.Empty;
				IsProjectNameValid = true;
			}
			// IsShowMessage is computed from the error text, so its change notification has to be
			// raised by hand.
			RaisePropertyChanged(() => IsShowMessage);
		}

		public bool IsShowMessage
		{
			get { return !string.IsNullOrEmpty(ProjectNameValidationError); }
		}

		public string ProjectNameValidationError
		{
			get { return _projectNameValidationError; }
			set { Set(() => ProjectNameValidationError, ref _projectNameValidationError, value); }
		}

		public ProjectType ProjectType
		{
			get { return _projectType; }
			set { Set(() => ProjectType, ref _projectType, value); }
		}

		#region Commands

		public RelayCommand CreateProjectCommand
		{
			get { return _createProjectCommand ?? (_createProjectCommand = new RelayCommand(ExecuteCreateProjectCommand, CanExecuteCreateProjectCommand)); }
		}

		[SuppressMessage("ReSharper", "AccessToDisposedClosure")]
		private void ExecuteCreateProjectCommand()
		{
			// If AddNewProject throws, the dialog stays open and the exception message is shown
			// instead.
			try
			{
				Main.AddNewProject(ProjectName, ProjectType);
				_dialogService.CloseModalWindow();
			}
			catch (Exception e)
			{
				_dialogService.ShowErrorMessage(string.Format("Failed to create new presentation\r\n{0}", e.Message), e);
			}
		}


		private MainViewModel Main
		{
			// Resolved from the container on each access.
			get { return Ioc.GetInstance<MainViewModel>(); }
		}


		private bool CanExecuteCreateProjectCommand()
		{
			return IsProjectNameValid;
		}

		public RelayCommand CloseCommand
		{
			get { return new RelayCommand(() => _dialogService.CloseModalWindow()); }
		}

		#endregion

		public GalaSoft.MvvmLight.Ioc.ISimpleIoc Ioc { get; set; }

		#region IDataErrorInfo Members

		public string this[string columnName]
		{
			get
			{
				// Reading the ProjectName error revalidates against the workspace before returning
				// the text.
				if (columnName.Equals(GetPropertyName(() => ProjectName)))
				{
					ValidateProjectName(ProjectName);
					return ProjectNameValidationError;
				}
				else
				{
					return null;
				}
			}
		}

		public string Error { get; private set; }

		#endregion
	}
}
