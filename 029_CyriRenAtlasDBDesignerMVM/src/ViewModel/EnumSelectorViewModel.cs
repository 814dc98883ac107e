/*
 * Backs a modal enum picker. On construction it asks on the GetEnumViewModelList token for the
 * available enum view models and copies whatever list a recipient hands back into
 * EnumViewModelList. The view binds its selection to ActiveEnum. AddEnumCommand then sends that
 * enum on one of two tokens chosen by SourceViewModelType, and sends CloseModalWindow last.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class EnumSelectorViewModel : ViewModelBase
    {
        public const string ActiveEnumPropertyName = "ActiveEnum";
        private EnumViewModel _activeEnum;
        private readonly ObservableCollection<EnumViewModel> _enumViewModelList = 
            new ObservableCollection<EnumViewModel>();

        public EnumSelectorViewModel()
        {
            // Enabled only while an enum is selected. SourceViewModelType must be set before the
            // command runs, because Equals is called on it directly. PropertiesExplorerViewModel
            // routes the result to the properties explorer token, and any other type routes it to
            // SendActiveEnum.
            AddEnumCommand = 
                new RelayCommand(
                    () =>
                    {
                        if (SourceViewModelType.Equals(typeof(PropertiesExplorerViewModel)))
                        {
                            Messenger.Default.Send(ActiveEnum, Constants.MessageToken.SendActiveEnumToPropertiesViewModel);
                        }
                        else
                        {
                            Messenger.Default.Send(ActiveEnum, Constants.MessageToken.SendActiveEnum);
                        }
                        
                        // The close request follows the selection message, so receivers get the
                        // enum before the window closes.
                        Messenger.Default.Send(string.Empty, Constants.MessageToken.CloseModalWindow);
                    }, 
                    () => ActiveEnum is not null);

            // The notification text is null. The callback appends without clearing, which is fine
            // here because the collection is still empty. If no recipient answers this token, the
            // list stays empty.
            Messenger.Default.Send(
                new NotificationMessageAction<IList<EnumViewModel>>(
                    null, 
                    enumViewModelList => 
                    {
                        foreach (var enumViewModel in enumViewModelList)
                        {
                            EnumViewModelList.Add(enumViewModel);
                        }
                    }), 
                Constants.MessageToken.GetEnumViewModelList);
        }

        public ObservableCollection<EnumViewModel> EnumViewModelList
        {
            get
            {
                return _enumViewModelList;
            }
        }
        public RelayCommand AddEnumCommand { get; private set; }
        public EnumViewModel ActiveEnum
        {
            get
            {
                return _activeEnum;
            }
            set
            {
                // Notification is raised only when a different instance is assigned, so
                // reselecting the same enum fires nothing.
                if (_activeEnum != value)
                {
                    _activeEnum = value;
                    RaisePropertyChanged(ActiveEnumPropertyName);
                }
            }
        }

        public Type SourceViewModelType { get; set; }
    }
}
