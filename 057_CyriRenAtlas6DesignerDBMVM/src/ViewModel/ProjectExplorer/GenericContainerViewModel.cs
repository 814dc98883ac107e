using System.Diagnostics.CodeAnalysis;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    /// <summary>
    /// Base view model class for all entity containers
    /// </summary>
    public abstract class GenericContainerViewModel : BaseTreeNodeViewModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
    }
}
