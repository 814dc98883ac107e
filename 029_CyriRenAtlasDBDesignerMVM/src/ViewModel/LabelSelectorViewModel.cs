/*
 * Backs a label picker. The constructor requests the label list on GetLabelList, passing an empty
 * string as the notification text, and appends the returned labels to LabelsList. AddLabelCommand
 * sends ActiveLabel on the properties explorer token when SourceViewModelType is
 * PropertiesExplorerViewModel, and on SendSelectedLabelItem otherwise. It sends no
 * CloseModalWindow message.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public class LabelSelectorViewModel : ViewModelBase
    {
        public const string ActiveLabelPropertyName = "ActiveLabel";
        private Label _activeLabel;
        private readonly ObservableCollection<Label> _labelsList =
            new ObservableCollection<Label>();

        public ObservableCollection<Label> LabelsList
        {
            get
            {
                return _labelsList;
            }
        }

        public LabelSelectorViewModel()
        {
            // Enabled only while a label is selected. SourceViewModelType has to be assigned
            // before the command runs, because Equals is called on it directly.
            AddLabelCommand =
                new RelayCommand(() =>
                {
                    if (SourceViewModelType.Equals(typeof(PropertiesExplorerViewModel)))
                    {
                        Messenger.Default.Send(ActiveLabel, Constants.MessageToken.SendSelectedLabelItemToPropertiesExplorer);
                    }
                    else
                    {
                        Messenger.Default.Send(ActiveLabel, Constants.MessageToken.SendSelectedLabelItem);
                    }
                }, () => ActiveLabel is not null);
            Messenger.Default.Send(
                new NotificationMessageAction<IList<Label>>(
                    string.Empty, 
                    labelsList => 
                    {
                        foreach (var label in labelsList)
                        {
                            // Adds straight to the backing field. Because the collection is
                            // observable, bound views see each label as it arrives.
                            _labelsList.Add(label);
                        }
                    }), 
                Constants.MessageToken.GetLabelList);
        }

        public RelayCommand AddLabelCommand { get; private set; }
        public Label ActiveLabel
        {
            get
            {
                return _activeLabel;
            }
            set
            {
                if (_activeLabel != value)
                {
                    _activeLabel = value;
                    RaisePropertyChanged(ActiveLabelPropertyName);
                }
            }
        }

        public Type SourceViewModelType { get; set; }
    }
}
