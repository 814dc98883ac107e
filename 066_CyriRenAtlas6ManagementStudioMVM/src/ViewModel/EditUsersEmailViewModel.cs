/*
 * Lets someone review and edit the email addresses of a set of users in a modal window, with the
 * list filtered by whether each user has an address. The constructor wraps every supplied
 * UserViewModel in an EditUserEmailViewModelWrapper and keeps them all in one list. It then copies
 * the ones that pass the current filter into UsersList, which the view binds to. The three Show
 * flags act as a radio group: turning one on clears the other two and rebuilds the filtered list.
 * Edits made through a wrapper write straight into its UserViewModel, and OkCommand only asks for
 * the window to close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;
using CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel
{
	public class EditUsersEmailViewModel : ViewModelBase
	{
		private readonly IEnumerable<UserViewModel> _usersWithoutEmailList;
		private readonly ObservableCollection<EditUserEmailViewModelWrapper> _filteredUsersList = new ObservableCollection<EditUserEmailViewModelWrapper>();
		/// <summary>
		/// Every wrapper, built once in the constructor; filtering only changes _filteredUsersList
		/// and never removes anything from this list.
		/// </summary>
		private readonly ObservableCollection<EditUserEmailViewModelWrapper> _allUsersList = new ObservableCollection<EditUserEmailViewModelWrapper>();
		private bool _showWithEmail;
		private bool _showWithoutEmail;
		/// <summary>
		/// Starts true, so the first GetFilteredList call shows every user.
		/// </summary>
		private bool _showAll = true;

		public EditUsersEmailViewModel(IEnumerable<UserViewModel> usersWithoutEmailList)
		{
			OkCommand = new RelayCommand(() =>
			{
				// Only sends true on the CloseModalWindow token; addresses were already written
				// into each UserViewModel as they were set.
				MessengerInstance.Send(true, Constants.MessageToken.CloseModalWindow); 
			});

			_usersWithoutEmailList = usersWithoutEmailList;
			foreach (var user in _usersWithoutEmailList)
			{
				var wrapper = new EditUserEmailViewModelWrapper(user);
				_allUsersList.Add(wrapper);
			}

			GetFilteredList();
		}

		/// <summary>
		/// Rebuilds UsersList from _allUsersList; with neither email flag set every user passes,
		/// and ShowOnlyWithEmail is tested before ShowOnlyWithoutEmail.
		/// </summary>
		void GetFilteredList()
		{
			try
			{
				var filteredlist = _allUsersList.AsEnumerable();
				if (_showWithEmail)
				{
					filteredlist = filteredlist.Where(u => (!string.IsNullOrWhiteSpace(u.EmailAddress)));
				}
				else if (_showWithoutEmail)
				{
					// Whitespace counts as no address, so a user whose address is "  " appears in
					// the without-email list.
					filteredlist = filteredlist.Where(u => (string.IsNullOrWhiteSpace(u.EmailAddress)));
				}

				// The Where query is deferred, so the filtering itself runs when this action
				// enumerates it.
				Action action = () =>
				{
					_filteredUsersList.Clear();
					foreach (var user in filteredlist)
					{
						_filteredUsersList.Add(user);
					}
				};
				// The collection is bound to the view, so outside unit tests it is refilled
				// through the application dispatcher.
				if (MainViewModel.IsRunningUnitTest)
				{
					action();
				}
				else
				{
					MainViewModel.ApplicationDispatcher.Invoke(action);
				}

			}
			catch (Exception ex)
			{
				MessengerInstance.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage<Exception>(ex, "Unexpected exception"), Constants.MessageToken.Error);
			}
		}

		public ObservableCollection<EditUserEmailViewModelWrapper> UsersList
		{
			get { return _filteredUsersList; }
		}

		public bool ShowAll
		{
			get { return _showAll; }
			set
			{
				if (_showAll != value)
				{
					_showAll = value;
					RaisePropertyChanged(()=> ShowAll);
					// Only switching a flag on refilters; switching one off by itself leaves the
					// list as it is.
					if (_showAll)
					{
						// Clears the other two fields directly rather than through their setters.
						_showWithEmail = _showWithoutEmail = false;
						GetFilteredList();
					}
				}
			}
		}

		public bool ShowOnlyWithEmail
		{
			get { return _showWithEmail; }
			set
			{
				if (_showWithEmail != value)
				{
					_showWithEmail = value;
					RaisePropertyChanged(() => ShowOnlyWithEmail);
					if (_showWithEmail)
					{
						_showAll = _showWithoutEmail = false;
						GetFilteredList();
					}
				}
			}
		}

		public bool ShowOnlyWithoutEmail
		{
			get { return _showWithoutEmail; }
			set
			{
				if (_showWithoutEmail != value)
				{
					_showWithoutEmail = value;
					RaisePropertyChanged(() => ShowOnlyWithoutEmail);
					if (_showWithoutEmail)
					{
						_showWithEmail = _showAll= false;
						GetFilteredList();
					}
				}
			}
		}

		public RelayCommand OkCommand { get; set; }
	}

	/// <summary>
	/// Exposes one user's name and address for editing and passes the address and check state
	/// through to the wrapped UserViewModel.
	/// </summary>
	public class EditUserEmailViewModelWrapper : ViewModelBase
	{
		private readonly UserViewModel _userVm;

		/// <summary>
		/// Starts false, so the check stays disabled until a valid address is entered.
		/// </summary>
		private bool _isCheckEnabled;

		public EditUserEmailViewModelWrapper(UserViewModel userVm)
		{
			_userVm = userVm;
			// Copied once; later changes to these values on the user object do not show here.
			UserName = userVm.UserName;
			DisplayName = userVm.DisplayName;
			// Writes false into the wrapped user, so each user starts unchecked when wrapped.
			IsChecked = false;
		}

		public string UserName { get; set; }

		public string DisplayName { get; set; }

		public string EmailAddress
		{
			get { return _userVm.EmailAddress; }
			set
			{
				if (_userVm.EmailAddress != value)
				{
					_userVm.EmailAddress = value;
					RaisePropertyChanged(()=> EmailAddress);
					// A valid address enables and ticks the check; an invalid or cleared one
					// disables and unticks it.
					IsCheckEnabled = Helpers.IsEmailValidFormat(_userVm.EmailAddress);
					IsChecked = IsCheckEnabled;
				}
			}
		}

		public bool IsChecked
		{
			get { return _userVm.IsChecked; } 
			set
			{
				if (_userVm.IsChecked != value)
				{
					_userVm.IsChecked = value;
					RaisePropertyChanged(() => IsChecked);
				}
			}
		}

		public bool IsCheckEnabled
		{
			get { return _isCheckEnabled; }
			set
			{
				if (_isCheckEnabled != value)
				{
					_isCheckEnabled = value;
					RaisePropertyChanged(() => IsCheckEnabled);
				}
			}
		}

		public UserViewModel UserVm { get { return _userVm; } }
	}
}
