/*
 * Holds the description typed into a new-version dialog. OkCommand passes the whole view model to
 * the callback given at construction and then raises CloseRequest if anyone listens, so the
 * callback reads Description before the dialog closes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Dialog
{
	public class NewProjectVersionViewModel : ViewModelBase, IViewModelDialog
	{

		private readonly Action<NewProjectVersionViewModel> _applyCallback;
		private string _description;
		public event Action CloseRequest;

		public NewProjectVersionViewModel(Action<NewProjectVersionViewModel> applyCallback)
		{
			_applyCallback = applyCallback;
		}

		public RelayCommand OkCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					_applyCallback(this);
					if (CloseRequest != null)
					{
						CloseRequest();
					}

				});
			}
		}

		public string Description
		{
			get { return _description; }
			set {
				if (_description != value)
				{
					_description = value;
					RaisePropertyChanged(() => Description);
				}
			}
		}
	}
}
