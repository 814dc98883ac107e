/*
 * Wraps a User model for data binding. Most name properties pass straight through to the model,
 * and a change notification is raised only when a value actually changes. The constructor that
 * takes a User splits any name@domain user name into its parts. The copy constructor shares the
 * source's User object instead of making a new one, so edits through either view model reach the
 * same model.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;
using CyriRen.Atlas6.ManagementStudio.MVM.Utils;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
	public class UserViewModel : ViewModelBase
	{
		private readonly User _user;
		private string _accountName = string.Empty;
		private string _licenseType;
		private string _licenseCabability;
		private string _licenseKey;

		public UserViewModel()
		{
			_user = new User();
		}

		public override string ToString()
		{
			return DisplayName;
		}

		/// <summary>
		/// Orders users by user name, ignoring case under the current culture rather than
		/// ordinally.
		/// </summary>
		public class UserViewModelComparer : IComparer<UserViewModel>
		{
			public int Compare(UserViewModel x, UserViewModel y)
			{
				return string.Compare(x.UserName, y.UserName, System.StringComparison.CurrentCultureIgnoreCase);
			}
		}

		public UserViewModel(User user)
		{
			_user = user;
			// A null UserName throws here. For "u1@dom", the model's UserName becomes "u1" and its
			// DomainName "dom", and AccountName is then set to "u1".
			if (_user.UserName.Contains("@"))
			{
				// user name with domain
				_user.SetUserNameAndDomain(_user.UserName);
			}

			AccountName = _user.UserName;
		}

		/// <summary>
		/// The User constructor runs first, and the AccountName it sets is then overwritten with
		/// the source's. IsChecked is copied, but the license values and the disable flags are not.
		/// </summary>
		public UserViewModel(UserViewModel userVm) : this(userVm.User)
		{
			AccountName = userVm.AccountName;
			EmailAddress = userVm.EmailAddress;
			IsChecked = userVm.IsChecked;
		}

		public User User => _user;

		public string AccountName
		{
			get => _accountName;
			set
			{
				if (_accountName != value)
				{
					_accountName = value;
					RaisePropertyChanged(() => AccountName);
				}
			}
		}

		public string UserName
		{
			get => _user.UserName;
			set
			{
				if (_user.UserName != value)
				{
					_user.UserName = value;
					RaisePropertyChanged(() => UserName);
				}
			}
		}

		public string DomainName
		{
			get => _user.DomainName;
			set
			{
				if (_user.DomainName != value)
				{
					_user.DomainName = value;
					RaisePropertyChanged(() => DomainName);
				}
			}
		}

		public string UserNameWithDomain => _user.UserNameWithDomain;

		public string FirstName
		{
			get => _user.FirstName;
			set
			{
				if (_user.FirstName != value)
				{
					_user.FirstName = value;
					RaisePropertyChanged(() => FirstName);
				}
			}
		}

		public string LastName
		{
			get => _user.LastName;
			set
			{
				if (_user.LastName != value)
				{
					_user.LastName = value;
					RaisePropertyChanged(() => LastName);
				}
			}
		}

		/// <summary>
		/// Falls back in this order: the model's DisplayName, then AccountName, then "First Last"
		/// when both parts are set, and otherwise UserName. With only FirstName set and AccountName
		/// empty, it returns UserName.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (string.IsNullOrEmpty(_user.DisplayName))
				{
					if (string.IsNullOrEmpty(_accountName))
					{
						if (string.IsNullOrEmpty(_user.FirstName) || string.IsNullOrEmpty(_user.LastName))
						{
							return _user.UserName;
						}

						return _user.FirstName + " " + _user.LastName;
					}

					return _accountName;
				}

				return _user.DisplayName;
			}
		}

		/// <summary>
		/// Setting this raises no change notification, unlike the other editable properties.
		/// </summary>
		public string EmailAddress { get; set; }

		public string LicenseType
		{
			get => _licenseType;
			set
			{
				if (_licenseType != value)
				{
					_licenseType = value;

					RaisePropertyChanged(() => LicenseType);
				}
			}
		}

		public string LicenseCabability
		{
			get => _licenseCabability;
			set
			{
				if (_licenseCabability != value)
				{
					_licenseCabability = value;

					RaisePropertyChanged(() => LicenseCabability);
				}
			}
		}

		public string LicenseKey
		{
			get => _licenseKey;
			set
			{
				if (_licenseKey != value)
				{
					_licenseKey = value;

					RaisePropertyChanged(() => LicenseKey);
				}
			}
		}

		/// <summary>
		/// IsChecked raises its notification using this constant name rather than an expression.
		/// </summary>
		public const string IsCheckedPropertyName = "IsChecked";

		private bool _isChecked;

		public bool IsChecked
		{
			get => _isChecked;
			set
			{
				if (_isChecked == value) return;
				_isChecked = value;
				RaisePropertyChanged(IsCheckedPropertyName);
			}
		}

		private bool _disableUpload;

		public bool DisableUpload
		{
			get => _disableUpload;
			set
			{
				if (_disableUpload != value)
				{
					_disableUpload = value;
					RaisePropertyChanged(() => DisableUpload);
				}
			}
		}

		private bool _disableAutomation;

		public bool DisableAutomation
		{
			get => _disableAutomation;
			set
			{
				if (_disableAutomation != value)
				{
					_disableAutomation = value;
					RaisePropertyChanged(() => DisableAutomation);
				}
			}
		}
	}
}
