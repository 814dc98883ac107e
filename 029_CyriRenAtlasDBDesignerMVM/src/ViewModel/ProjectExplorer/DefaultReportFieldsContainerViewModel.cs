/*
 * Tree node under an entity definition that holds the fields chosen for its default report.
 * AddRemoveFieldsCommand sends the node itself on CreateMultiFieldSelectorView. When
 * MultiFieldSelectorViewModel is given this node, it reads FieldViewModelList to pre-tick its
 * entries and replaces the list on confirmation.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public class DefaultReportFieldsContainerViewModel : GenericContainerViewModel
    {
        public const string FieldViewModelListPropertyName = "FieldViewModelList";
        private IList<FieldViewModel> _fieldViewModelList =
            new List<FieldViewModel>();

        public DefaultReportFieldsContainerViewModel(EntityDefinitionViewModel entityDefinitionViewModel)
        {
            EntityDefinitionViewModel = entityDefinitionViewModel;
            Name = "Default report fields";
            AddRemoveFieldsCommand =
                new RelayCommand(() => Messenger.Default.Send(this, Constants.MessageToken.CreateMultiFieldSelectorView));

        }

        public IList<FieldViewModel> FieldViewModelList
        {
            get
            {
                return _fieldViewModelList;
            }
            set
            {
                // Notification fires only when the whole list is replaced. Adding to or removing
                // from the current list in place raises nothing, since it is a plain IList.
                if (_fieldViewModelList != value)
                {
                    _fieldViewModelList = value;
                    RaisePropertyChanged(FieldViewModelListPropertyName);
                }
            }
        }

        public RelayCommand AddRemoveFieldsCommand { get; private set; }
        public EntityDefinitionViewModel EntityDefinitionViewModel { get; set; }
    }
}
