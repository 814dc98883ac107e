/*
 * Adds a settable display name to the base tree-node view model for container nodes.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    public abstract class GenericContainerViewModel : BaseTreeNodeViewModel
    {
        public string Name { get; set; }
    }
}
