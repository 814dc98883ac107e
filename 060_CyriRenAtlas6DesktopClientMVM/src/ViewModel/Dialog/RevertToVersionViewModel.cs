/*
 * Lets the user pick a project version to revert to. The versions passed in are copied into an
 * observable collection, and null is treated as an empty list. ApplyCommand is enabled only while
 * an item is selected; it hands that version to the callback and then raises CloseRequest if it
 * has listeners.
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
	public class RevertToVersionViewModel : ViewModelBase, IViewModelDialog
	{
		private readonly Action<ProjectVersion> _applyCallback;
		public event Action CloseRequest;
		private readonly ObservableCollection<ProjectVersion> _projectVersions = new ObservableCollection<ProjectVersion>();

		public RevertToVersionViewModel(IEnumerable<ProjectVersion> projectVersions, Action<ProjectVersion> applyCallback)
		{
			if (projectVersions != null)
			{
				foreach (var item in projectVersions)
				{
					_projectVersions.Add(item);
				}
			}

			_applyCallback = applyCallback;
		}

		public ObservableCollection<ProjectVersion> ProjectVersions
		{
			get { return _projectVersions; }
		}

		public ProjectVersion SelectedItem { get; set; }

		public RelayCommand ApplyCommand
		{
			get
			{
				// A new command instance is built on each read of the property.
				return new RelayCommand(() =>
				{
					_applyCallback(SelectedItem);
					if (CloseRequest != null)
					{
						CloseRequest();
					}
				},
					() => SelectedItem != null);
			}
		}
	}
}
