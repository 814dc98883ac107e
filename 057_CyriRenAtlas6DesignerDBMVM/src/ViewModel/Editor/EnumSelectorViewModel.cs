/*
 * Lets the user pick one enum from a list supplied by another component. The constructor asks,
 * through the messenger, for the enum view models and copies them into EnumList. The view binds
 * the chosen one to ActiveEnum, and both commands close the active document with true.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
  public class EnumSelectorViewModel : ViewModelBase
  {
    private EnumViewModel _activeEnum;

    /// <summary>
    /// Readonly and created once, so bindings to EnumList keep the same collection; items are only
    /// ever added to it.
    /// </summary>
    private readonly ObservableCollection<EnumViewModel> _enumViewModelList =
      new ObservableCollection<EnumViewModel>();

    public EnumSelectorViewModel()
    {
      // Selecting and double-clicking behave the same: each command can execute only while an enum
      // is chosen.
      SelectEnumCommand = new RelayCommand(
        () => MessengerInstance.Send(true, Constants.MessageToken.CloseActiveDocument),
        () => ActiveEnum != null);

      // Delivery is synchronous, so EnumList is filled before the constructor returns when a
      // recipient answers; with none, the list stays empty.
      MessengerInstance.Send(new NotificationMessageAction<IList<EnumViewModel>>(null,
                                                                                 enumViewModelList =>
                                                                                 {
                                                                                   foreach (
                                                                                     EnumViewModel enumVm in
                                                                                       enumViewModelList)
                                                                                   {
                                                                                     EnumList.Add(enumVm);
                                                                                   }
                                                                                 }),
                             Constants.MessageToken.EnumViewModelList);

      ItemDoubleClickCommand = new RelayCommand(
        () => MessengerInstance.Send(true, Constants.MessageToken.CloseActiveDocument), () => ActiveEnum != null);
    }

    #region public members

    #region properties

    public ObservableCollection<EnumViewModel> EnumList
    {
      get { return _enumViewModelList; }
    }

    public EnumViewModel ActiveEnum
    {
      get { return _activeEnum; }
      set
      {
        if (_activeEnum != value)
        {
          _activeEnum = value;
          RaisePropertyChanged(() => ActiveEnum);
        }
      }
    }

    #endregion properties

    #region commands

    public RelayCommand SelectEnumCommand { get; private set; }

    public RelayCommand ItemDoubleClickCommand { get; private set; }

    #endregion commands

    #endregion public members
  }
}
