using System.Collections.Generic;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    /// <summary>
    /// Container node captioned "Fields". It only holds a list of field view models.
    /// </summary>
    public class FieldsContainerViewModel : GenericContainerViewModel
    {
        /// <summary>
        /// Initializes a new instance of the FieldsContainerViewModel class.
        /// </summary>
        public FieldsContainerViewModel()
        {
            // Caption shown in the tree.
            Name = "Fields";

        }
        #region Fields
        /// <summary>
        /// The fieldViewModelList field
        /// </summary>
        private readonly IList<FieldViewModel> _fieldViewModelList = new List<FieldViewModel>();
        #endregion
        #region Properties
        /// <summary>
        /// Gets the fieldViewModelList field
        /// </summary>
        public IList<FieldViewModel> FieldViewModelList
        {
            get { return _fieldViewModelList; }

        }
        #endregion
    }
}
