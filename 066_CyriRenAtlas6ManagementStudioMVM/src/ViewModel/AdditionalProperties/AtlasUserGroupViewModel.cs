/*
 * Wraps a UserGroup model for data binding. Name and the five boolean flags read and write
 * straight through to the model, and each raises a property change only when the stored value
 * actually differs. The user list is either supplied by the caller or built from the model's Users
 * when the object is constructed. A messenger subscription keeps it in step by replacing both
 * lists whenever a UserGroupUserListUpdated message arrives for a group with the same name.
 * AssignFrom copies one wrapper's settings and users onto another.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.ManagementServiceLibrary.Shared;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.AdditionalProperties
{
    public class AtlasUserGroupViewModel : ViewModelBase
    {
        public AtlasUserGroupViewModel(UserGroup userGroup, ObservableCollection<UserViewModel> userViewModelList)
        {
            UserGroup = userGroup;
            UserViewModelList = userViewModelList;

            // A null list from the caller is rebuilt here from the model, one new UserViewModel
            // per user. A non-null list is kept as the same instance the caller holds and is not
            // checked against the model's Users.
            if (null == UserViewModelList)
            {
                UserViewModelList = new ObservableCollection<UserViewModel>();
                if (null != userGroup.Users)
                {
                    foreach (var user in userGroup.Users)
                    {
                        UserViewModelList.Add(new UserViewModel(user));
                    }
                }
            }

            // Each instance registers under the shared token, so every wrapper sees every update.
            // The name match is case-insensitive under the current culture, so groups named
            // "Sales" and "sales" would both react to the same message.
            MessengerInstance.Register<UserGroup>(this, Constants.MessageToken.UserGroupUserListUpdated,
                r =>
                {
                    if (UserGroup.Name.Equals(r.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        UserViewModelList.Clear();
                        // The view-model list and the model's Users are cleared and refilled in
                        // the same loop, so after a matching message both hold the same users in
                        // the message's order; a null Users on the model is left null.
                        if (null != UserGroup.Users)
                        {
                            UserGroup.Users.Clear();
                        }

                        foreach (var user in r.Users)
                        {
                            UserViewModelList.Add(new UserViewModel(user));
                            if (null != UserGroup.Users)
                            {
                                UserGroup.Users.Add(user);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// The name and flags go through the setters, so each changed value is written to this
        /// object's UserGroup and raises its own notification. The list is refilled with the very
        /// UserViewModel instances held by other, not copies. A null list on other leaves this list
        /// as it was, and the model's Users is not touched here.
        /// </summary>
        internal void AssignFrom(AtlasUserGroupViewModel other)
        {
            Name = other.Name;
            Upload = other.Upload;
            Excel = other.Excel;
            Word = other.Word;
            PowerPoint = other.PowerPoint;
            Outlook = other.Outlook;
            if (other.UserViewModelList != null)
            {
                if (null == UserViewModelList)
                {
                    UserViewModelList = new ObservableCollection<UserViewModel>();
                }
                else
                {
                    UserViewModelList.Clear();
                }
                foreach(var user in other.UserViewModelList)
                {
                    UserViewModelList.Add(user); 
                }
            }
        }

        /// <summary>
        /// All the bindable properties below store their values in this model and keep no state of
        /// their own.
        /// </summary>
        public UserGroup UserGroup { get; private set; }

        public ObservableCollection<UserViewModel> UserViewModelList { get; private set; }

        public string Name
        {
            get
            {
                return UserGroup.Name;
            }
            set
            {
                // Only leading whitespace is removed, so " Sales " is stored as "Sales ". The
                // comparison runs after trimming, so setting " Sales" when the name is already
                // "Sales" raises no notification.
                var trimmed = value.TrimStart();
                if (trimmed != UserGroup.Name)
                {
                    UserGroup.Name = trimmed;
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// Upload and the four flags after it share one pattern: compare with the model, write only
        /// on change, then notify by name.
        /// </summary>
        public bool Upload
        {
            get
            {
                return UserGroup.Upload;
            }
            set
            {
                if (UserGroup.Upload != value)
                {
                    UserGroup.Upload = value;
                    RaisePropertyChanged(() => Upload);
                }
            }
        }

        public bool Excel
        {
            get
            {
                return UserGroup.Excel;
            }
            set
            {
                if (UserGroup.Excel != value)
                {
                    UserGroup.Excel = value;
                    RaisePropertyChanged(() => Excel);
                }
            }
        }

        public bool Word
        {
            get
            {
                return UserGroup.Word;
            }
            set
            {
                if (UserGroup.Word != value)
                {
                    UserGroup.Word = value;
                    RaisePropertyChanged(() => Word);
                }
            }
        }

        public bool PowerPoint
        {
            get
            {
                return UserGroup.PowerPoint;
            }
            set
            {
                if (UserGroup.PowerPoint != value)
                {
                    UserGroup.PowerPoint = value;
                    RaisePropertyChanged(() => PowerPoint);
                }
            }
        }

        public bool Outlook
        {
            get
            {
                return UserGroup.Outlook;
            }
            set
            {
                if (UserGroup.Outlook != value)
                {
                    UserGroup.Outlook = value;
                    RaisePropertyChanged(() => Outlook);
                }
            }
        }

    }
}
