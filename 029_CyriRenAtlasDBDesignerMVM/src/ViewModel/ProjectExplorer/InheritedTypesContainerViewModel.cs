/*
 * Tree node that owns the list of inherited types. Its constructor registers for
 * AddNewInheritedType and RemoveInheritedType, so the list changes only through those messages.
 * AddNewInheritedTypeCommand sends an empty string on CreateAddEditInheritedTypeView to ask for a
 * new type.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public class InheritedTypesContainerViewModel : GenericContainerViewModel
    {
        #region Fields
        
        private readonly ObservableCollection<InheritedTypeViewModel> _inheritedTypeViewModelList =
            new ObservableCollection<InheritedTypeViewModel>();

        #endregion // Fields

        #region C'tor

        public InheritedTypesContainerViewModel()
        {
            Name = "Inherited types";
            AddNewInheritedTypeCommand =
                new RelayCommand(() => Messenger.Default.Send(string.Empty, Constants.MessageToken.CreateAddEditInheritedTypeView));
            // Each add message appends without a duplicate check, so the same instance sent twice
            // appears twice.
            Messenger.Default.Register<InheritedTypeViewModel>(
                this, 
                Constants.MessageToken.AddNewInheritedType, 
                inheritedTypeViewModel => _inheritedTypeViewModelList.Add(inheritedTypeViewModel));
            Messenger.Default.Register<InheritedTypeViewModel>(
                this,
                Constants.MessageToken.RemoveInheritedType,
                inheritedTypeViewModel =>
                    {
                        // On removal, the type leaves the list and every field linked to it has
                        // its InheritedType cleared. The loop walks a copy: if clearing a field's
                        // InheritedType changes the type's FieldViewModelList, enumerating the
                        // original list would throw.
                        _inheritedTypeViewModelList.Remove(inheritedTypeViewModel);
                        var fieldViewModelList = new List<FieldViewModel>(inheritedTypeViewModel.FieldViewModelList);
                        foreach (var fieldViewModel in fieldViewModelList)
                        {
                            fieldViewModel.InheritedType = null;
                        }
                    });
        }
        #endregion // C'tor

        #region Properties / Commands

        public RelayCommand AddNewInheritedTypeCommand { get; private set; }
        public ObservableCollection<InheritedTypeViewModel> InheritedTypeViewModelList
        {
            get
            {
                return _inheritedTypeViewModelList;
            }
        }

        #endregion // Properties / Commands
    }
}
