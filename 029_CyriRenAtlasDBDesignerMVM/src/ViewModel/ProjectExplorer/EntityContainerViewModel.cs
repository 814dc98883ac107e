/*
 * Acts as the project explorer's root node labelled "Tables" and holds the entity definition view
 * models. Its list is created once, so the property always returns the same collection, and only
 * the contents change.
 */
using System.Collections.ObjectModel;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public class EntityContainerViewModel : GenericContainerViewModel
    {

        #region Data Properties

        private readonly ObservableCollection<EntityDefinitionViewModel> _entDefViewModelList =
            new ObservableCollection<EntityDefinitionViewModel>();

        #endregion

        #region Constructors

        public EntityContainerViewModel()
        {
            Name = "Tables";
        }

        #endregion

        #region Helper Properties

        public ObservableCollection<EntityDefinitionViewModel> EntDefViewModelList { get { return _entDefViewModelList; } }

        #endregion

    }
}
