/*
 * Holds the project's EnumViewModel list under a tree node named "Enums" and keeps it in step with
 * messenger traffic. It adds the enum sent on AddNewEnum, and on RemoveEnum it drops the enum and
 * detaches every field that used it. Its command requests the add/edit enum view with an
 * empty-string payload.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    /// <summary>
    /// Extends the GenericContainerViewModel used in the tree view user control, adding some custom functionality for enums...
    /// </summary>
    public class EnumsContainerViewModel : GenericContainerViewModel
    {
        #region Fields
        private readonly ObservableCollection<EnumViewModel> _enumViewModelList = new ObservableCollection<EnumViewModel>();
        #endregion

        /// <summary>
        /// Initializes a new instance of the EnumsContainerViewModel class.
        /// </summary>
        public EnumsContainerViewModel()
        {
            Name = "Enums";

            #region AddNewEnumCommand Definition
            this.AddNewEnumCommand = new RelayCommand (
                () =>
                {
                    Messenger.Default.Send (string.Empty, Constants.MessageToken.CreateAddEditEnumView);
                });

            #endregion

            // Appends each sent enum without a duplicate check, so sending one instance twice
            // lists it twice.
            Messenger.Default.Register<EnumViewModel> (
                this,
                Constants.MessageToken.AddNewEnum,
                enumViewModel => _enumViewModelList.Add (enumViewModel));

            Messenger.Default.Register<EnumViewModel> (
                this,
                Constants.MessageToken.RemoveEnum,
                (enumViewModel) =>
                {
                    // Remove does nothing if the enum is not listed, but the fields below are
                    // still detached.
                    _enumViewModelList.Remove (enumViewModel);   
                    //remove EnumType from field!!!
                    var fieldViewModelList = new System.Collections.Generic.List<FieldViewModel> (enumViewModel.FieldViewModelList);
                    // Clearing EnumType removes the field from enumViewModel.FieldViewModelList
                    // inside the FieldViewModel setter, so the loop runs over a copy. Iterating
                    // the live list would change it during enumeration and throw. Each field's
                    // model EnumType is set to null as well.
                    foreach( var fieldViewModel in fieldViewModelList)
                    {
                        fieldViewModel.EnumType = null;

                    }
                });
        }

        #region AddNewEnumCommand

        /// <summary>
        /// Gets the AddNewEnumCommand.
        /// </summary>
        public RelayCommand AddNewEnumCommand
        {
            get;
            private set;
        }

        #endregion

        public ObservableCollection<EnumViewModel> EnumViewModelList
        {
            get { return _enumViewModelList; }
        }
    }
}
