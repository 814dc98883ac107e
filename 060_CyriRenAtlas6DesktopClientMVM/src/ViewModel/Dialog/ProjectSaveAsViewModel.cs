/*
 * Backs a Save As dialog that writes a project under a new name, optionally with a different
 * project type, into a chosen workspace. The file name and the workspace session both feed
 * UpdateValidationMessage, which sets ErrorMessage and, through it, HasError. SaveProjectCommand
 * changes the name and type on the object ObjectCopier.Clone returns. It then hands that object to
 * SaveAction, closes the dialog and runs the optional callback.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects;

using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog
{
	public class ProjectSaveAsViewModel : ViewModelBase, IViewModelDialog
	{
		public ProjectSaveAsViewModel(string title, IAtlasController atlas, IWorkspace currentWorkspace, Project project, Action onSaveAsCallback, Action<IWorkspace, Project> saveAction)
		{
			Title = title;
			// In the designer, only the callbacks and a Presentation target type are set, and no
			// workspace session is created.
			if (IsInDesignMode)
			{
				OnSaveAsCallback = onSaveAsCallback;
				SaveAction = saveAction;
				TargetProjectType = ProjectType.Presentation;
				SwitchToProjectTypes = ProjectDefaultConstants.SwitchTargetProjectTypes(TargetProjectType);
				return;
			}

			// The session receives UpdateValidationMessage as its callback. It has to exist before
			// FileName is assigned, because the FileName setter reads
			// WorkspaceSession.CurrentWorkspace.
			WorkspaceSession = new WorkspaceSessionViewModel(atlas, UpdateValidationMessage);
			OnSaveAsCallback = onSaveAsCallback;
			SaveAction = saveAction;

			WorkspaceSession.CurrentWorkspace = currentWorkspace;

			_view = atlas.View;

			Project = project;
			FileName = project.Name;
			TargetProjectType = Project.ProjectType;

			SwitchToProjectTypes = ProjectDefaultConstants.SwitchTargetProjectTypes(Project.ProjectType);
		}

		private Action OnSaveAsCallback { get; set; }

		public Action<IWorkspace, Project> SaveAction { get; set; }

		private Project _project;
		private string _fileName;
		private readonly IAddInView _view;
		private string _errorMessage;
		private bool _hasError;
		private ProjectType _targetProjectType;

		private Project Project
		{
			get { return _project; }
			set { Set(() => Project, ref _project, value); }
		}

		public RelayCommand SaveProjectCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					// Title validity is checked again when the command runs. An already existing
					// file name does not stop the save; it only shows up in ErrorMessage.
					if (Workspace.IsValidProjectTitle(FileName))
					{
						var targetWorkspace = WorkspaceSession.CurrentWorkspace;

						// Clone the original project
						var targetProject = ObjectCopier.Clone(Project);

						targetProject.Name = FileName;
						targetProject.ProjectType = TargetProjectType;
						
						SaveAction(targetWorkspace, targetProject);
						CloseDialog();

						if(OnSaveAsCallback != null)
						{
							OnSaveAsCallback();
						}
					}
					else
					{
						_view.ShowErrorMessage(
							string.Format(AtlasLabel.Instance.FileNameContainsInvalidCharactersFormat, FileName));
					}
					
				}, () => !string.IsNullOrEmpty(FileName) && WorkspaceSession.CurrentWorkspace != null);
			}
		}

		public string FileName
		{
			get { return _fileName; }
			set
			{
				Set(() => FileName, ref _fileName, value);
				UpdateValidationMessage();
			}
		}

		/// <summary>
		/// The first failing check wins: missing workspace, empty name, invalid characters, then
		/// existing file. If all pass, the message is empty and HasError becomes false.
		/// </summary>
		private void UpdateValidationMessage()
		{
			if (WorkspaceSession.CurrentWorkspace == null)
			{
				ErrorMessage = "No workspace selected";
			}
			else if(string.IsNullOrEmpty(FileName))
			{
				ErrorMessage = AtlasLabel.Instance.PresentationTitleCannotByEmpty;
			}
			else if (!Workspace.IsValidProjectTitle(FileName))
			{
				ErrorMessage = AtlasLabel.Instance.PresentationTitleInvalidCharacters;
			}
			else if(WorkspaceSession.CurrentWorkspace.IsProjectFileExists(FileName))
			{
				ErrorMessage = AtlasLabel.Instance.PresentationTitleAlreadyExists;
			}
			else
			{
				ErrorMessage = string.Empty;
			}
		}

		#region Close
		public event Action CloseRequest;

		private void CloseDialog()
		{
			var handler = CloseRequest;
			if (handler != null)
			{
				handler();
			}
		}

		#endregion

		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				Set(() => ErrorMessage, ref _errorMessage, value);
				HasError = !string.IsNullOrEmpty(ErrorMessage);
			}
		}

		public bool HasError
		{
			get { return _hasError; }
			set { Set(() => HasError, ref _hasError, value); }
		}



		/// <summary>
		/// Filled from the project's type at construction, or from Presentation in design mode.
		/// </summary>
		public IList<ProjectType> SwitchToProjectTypes { get; set; }

		public ProjectType TargetProjectType
		{
			get { return _targetProjectType; }
			set { Set(() => TargetProjectType, ref _targetProjectType, value); }
		}

		public WorkspaceSessionViewModel WorkspaceSession { get; set; }

		public string Title { get; set; }
	}
}
