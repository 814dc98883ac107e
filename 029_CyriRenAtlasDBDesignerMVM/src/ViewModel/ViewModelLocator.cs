namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Each view model is held in a static field, so every locator instance and every binding
        /// shares one object per screen until its Clear method runs.
        /// </summary>
        private static MainViewModel _main;
        private static ProjectExplorerViewModel _projectExplorerViewModel;
        private static PropertiesExplorerViewModel _propertiesExplorerViewModel;
        private static NewProjectViewModel _newProjectViewModel;
        /// <summary>
        /// The field name is spelled this way; the matching methods and properties use
        /// "Preferences".
        /// </summary>
        private static PreferencesViewModel _prefrencesViewModel;
        private static LabelSelectorViewModel _labelSelectorViewModel;
        private static AddEditEnumViewModel _addEditEnumViewModel;
        private static AddEditRelationshipViewModel _addEditRelationshipViewModel;
        private static TableSelectorViewModel _tableSelectorViewModel;
        private static FieldSelectorViewModel _fieldSelectorViewModel;
        private static EnumSelectorViewModel _enumSelectorViewModel;
        private static PublishViewModel _publishViewModel;
        private static AddEditInheritedTypeViewModel _addEditInheritedTypeViewModel;
        private static InheritedTypeSelectorViewModel _inheritedTypeSelectorViewModel;
        private static MultiFieldSelectorViewModel _multiFieldSelectorViewModel;

        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
              // Builds the main view model as soon as the locator exists instead of waiting for
              // the first binding to read it.
              CreateMain();
        }

        #region Main

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public static MainViewModel MainStatic
        {
            // Lazily creates on first read, so a read after ClearMain gives a new MainViewModel
            // rather than null.
            get
            {
                if (_main == null)
                {
                    CreateMain();
                }

                return _main;
            }
        }

        /// <summary>
        /// Instance wrapper for the static property, since XAML bindings read instance properties
        /// of the locator resource.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return MainStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the Main property.
        /// </summary>
        public static void ClearMain()
        {
            // Throws NullReferenceException if Main was never created or was already cleared;
            // Cleanup checks for null first, but direct callers must too.
            _main.Cleanup();
            _main = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the Main property.
        /// </summary>
        public static void CreateMain()
        {
            // Does nothing when an instance already exists, so calling it again neither replaces
            // nor resets the view model.
            if (_main == null)
            {
                _main = new MainViewModel();
            }
        }

        #endregion

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
            // Each Clear method calls Cleanup on its field without a null check, so each one is
            // guarded here; view models that were never created are skipped.
            if (_main != null)
            {
                ClearMain();
            }

            if(_projectExplorerViewModel != null)
            {
                ClearProjectExplorerViewModel();
            }

            if (_propertiesExplorerViewModel != null)
            {
                ClearPropertiesExplorerViewModel();
            }

            if (_newProjectViewModel != null)
            {
                ClearNewProjectViewModel();
            }

            if (_prefrencesViewModel != null)
            {
                ClearPreferencesViewModel();
            }

            if (_labelSelectorViewModel != null)
            {
                ClearLabelSelectorViewModel();
            }

            if (_addEditEnumViewModel != null)
            {
                // The enum dialog's Clear and Create methods use the name AddNewEnum, but they
                // handle the same AddEditEnumViewModel field.
                ClearAddNewEnumViewModel();
            }

            if (_addEditRelationshipViewModel != null)
            {
                ClearAddEditRelationshipViewModel();
            }

            if (_tableSelectorViewModel != null)
            {
                // Clearing the table picker drops the entity list it loaded, so the next access
                // builds a new instance and sends the list request again.
                ClearTableSelectorViewModel();
            }

            if (_fieldSelectorViewModel != null)
            {
                ClearFieldSelectorViewModel();
            }

            if (_enumSelectorViewModel != null)
            {
                ClearEnumSelectorViewModel();
            }

            if (_publishViewModel != null)
            {
                ClearPublishViewModel();
            }

            if (_addEditInheritedTypeViewModel != null)
            {
                ClearAddEditInheritedTypeViewModel();
            }

            if (_inheritedTypeSelectorViewModel != null)
            {
                ClearInheritedTypeSelectorViewModel();
            }

            if (_multiFieldSelectorViewModel != null)
            {
                ClearMultiFieldSelectorViewModel();
            }
        }

        #region ProjectExplorerView

        /// <summary>
        /// Gets the ProjectExplorerView property.
        /// </summary>
        public static ProjectExplorerViewModel ProjectExplorerViewModelStatic
        {
            get
            {
                if (_projectExplorerViewModel == null)
                {
                    CreateProjectExplorerViewModel();
                }

                return _projectExplorerViewModel;
            }
        }

        public ProjectExplorerViewModel ProjectExplorerViewModel
        {
            get
            {
                return ProjectExplorerViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the ProjectExplorerView property.
        /// </summary>
        public static void ClearProjectExplorerViewModel()
        {
            // Requires an existing instance; call it only after a null check, as Cleanup does.
            _projectExplorerViewModel.Cleanup();
            _projectExplorerViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the ProjectExplorerView property.
        /// </summary>
        public static void CreateProjectExplorerViewModel()
        {
            if (_projectExplorerViewModel == null)
            {
                _projectExplorerViewModel = new ProjectExplorerViewModel();
            }
        }

        #endregion

        #region PropertiesExplorerViewModel

        /// <summary>
        /// Gets the PropertiesExplorerViewModel property.
        /// </summary>
        public static PropertiesExplorerViewModel PropertiesExplorerViewModelStatic
        {
            get
            {
                if (_propertiesExplorerViewModel == null)
                {
                    CreatePropertiesExplorerViewModel();
                }

                return _propertiesExplorerViewModel;
            }
        }

        public PropertiesExplorerViewModel PropertiesExplorerViewModel
        {
            get
            {
                return PropertiesExplorerViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the PropertiesExplorerViewModel property.
        /// </summary>
        public static void ClearPropertiesExplorerViewModel()
        {
            _propertiesExplorerViewModel.Cleanup();
            _propertiesExplorerViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the PropertiesExplorerViewModel property.
        /// </summary>
        public static void CreatePropertiesExplorerViewModel()
        {
            if (_propertiesExplorerViewModel == null)
            {
                _propertiesExplorerViewModel = new PropertiesExplorerViewModel();
            }
        }

        #endregion

        #region NewProjectViewModel

        /// <summary>
        /// Gets the NewProjectView property.
        /// </summary>
        public static NewProjectViewModel NewProjectViewModelStatic
        {
            get
            {
                if (_newProjectViewModel == null)
                {
                    CreateNewProjectViewModel();
                }

                return _newProjectViewModel;
            }
        }

        public NewProjectViewModel NewProjectViewModel
        {
            get
            {
                return NewProjectViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the NewProjectView property.
        /// </summary>
        public static void ClearNewProjectViewModel()
        {
            _newProjectViewModel.Cleanup();
            _newProjectViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the NewProjectView property.
        /// </summary>
        public static void CreateNewProjectViewModel()
        {
            if (_newProjectViewModel == null)
            {
                _newProjectViewModel = new NewProjectViewModel();
            }
        }

        #endregion

        #region PreferencesViewModel

        /// <summary>
        /// Gets the PreferencesViewModel property.
        /// </summary>
        public static PreferencesViewModel PreferencesViewModelStatic
        {
            get
            {
                if (_prefrencesViewModel == null)
                {
                    CreatePreferencesViewModel();
                }

                return _prefrencesViewModel;
            }
        }

        public PreferencesViewModel PreferencesViewModel
        {
            get
            {
                return PreferencesViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the PreferencesViewModel property.
        /// </summary>
        public static void ClearPreferencesViewModel()
        {
            _prefrencesViewModel.Cleanup();
            _prefrencesViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the PreferencesViewModel property.
        /// </summary>
        public static void CreatePreferencesViewModel()
        {
            if (_prefrencesViewModel == null)
            {
                _prefrencesViewModel = new PreferencesViewModel();
            }
        }

        #endregion

        #region LabelSelectorViewModel

        /// <summary>
        /// Gets the LabelSelectorViewModel property.
        /// </summary>
        public static LabelSelectorViewModel LabelSelectorViewModelStatic
        {
            get
            {
                if (_labelSelectorViewModel == null)
                {
                    CreateLabelSelectorViewModel();
                }

                return _labelSelectorViewModel;
            }
        }

        public LabelSelectorViewModel LabelSelectorViewModel
        {
            get
            {
                return LabelSelectorViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the LabelSelectorViewModel property.
        /// </summary>
        public static void ClearLabelSelectorViewModel()
        {
            _labelSelectorViewModel.Cleanup();
            _labelSelectorViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the LabelSelectorViewModel property.
        /// </summary>
        public static void CreateLabelSelectorViewModel()
        {
            if (_labelSelectorViewModel == null)
            {
                _labelSelectorViewModel = new LabelSelectorViewModel();
            }
        }

        #endregion

        #region AddEditEnumViewModel

        /// <summary>
        /// Gets the AddNewEnumViewModel property.
        /// </summary>
        public static AddEditEnumViewModel AddEditEnumViewModelStatic
        {
            get
            {
                if (_addEditEnumViewModel == null)
                {
                    // The property is named AddEdit, but it calls the AddNewEnum factory; both
                    // refer to the same field.
                    CreateAddNewEnumViewModel();
                }

                return _addEditEnumViewModel;
            }
        }

        public AddEditEnumViewModel AddEditEnumViewModel
        {
            get
            {
                return AddEditEnumViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the AddNewEnumViewModel property.
        /// </summary>
        public static void ClearAddNewEnumViewModel()
        {
            // Requires an existing instance; calling it twice in a row throws
            // NullReferenceException.
            _addEditEnumViewModel.Cleanup();
            _addEditEnumViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the AddNewEnumViewModel property.
        /// </summary>
        public static void CreateAddNewEnumViewModel()
        {
            if (_addEditEnumViewModel == null)
            {
                _addEditEnumViewModel = new AddEditEnumViewModel();
            }
        }

        #endregion

        #region AddEditRelationshipViewModel

        /// <summary>
        /// Gets the AddEditRelationshipViewModel property.
        /// </summary>
        public static AddEditRelationshipViewModel AddEditRelationshipViewModelStatic
        {
            get
            {
                if (_addEditRelationshipViewModel == null)
                {
                    CreateAddEditRelationshipViewModel();
                }

                return _addEditRelationshipViewModel;
            }
        }

        public AddEditRelationshipViewModel AddEditRelationshipViewModel
        {
            get
            {
                return AddEditRelationshipViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the AddEditRelationshipViewModel property.
        /// </summary>
        public static void ClearAddEditRelationshipViewModel()
        {
            _addEditRelationshipViewModel.Cleanup();
            _addEditRelationshipViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the AddEditRelationshipViewModel property.
        /// </summary>
        public static void CreateAddEditRelationshipViewModel()
        {
            if (_addEditRelationshipViewModel == null)
            {
                _addEditRelationshipViewModel = new AddEditRelationshipViewModel();
            }
        }

        #endregion

        #region TableSelectorViewModel

        /// <summary>
        /// Gets the TableSelectorViewModel property.
        /// </summary>
        public static TableSelectorViewModel TableSelectorViewModelStatic
        {
            get
            {
                // The first read constructs the picker, and that is when it requests the entity
                // list; later reads reuse the same instance and list.
                if (_tableSelectorViewModel == null)
                {
                    CreateTableSelectorViewModel();
                }

                return _tableSelectorViewModel;
            }
        }

        public TableSelectorViewModel TableSelectorViewModel
        {
            get
            {
                return TableSelectorViewModelStatic;
            }
        }


        /// <summary>
        /// Provides a deterministic way to delete the TableSelectorViewModel property.
        /// </summary>
        public static void ClearTableSelectorViewModel()
        {
            // Requires an existing instance; calling it when the picker was never read or was
            // already cleared throws NullReferenceException.
            _tableSelectorViewModel.Cleanup();
            _tableSelectorViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the TableSelectorViewModel property.
        /// </summary>
        public static void CreateTableSelectorViewModel()
        {
            // Creating it here also sends the entity list request, so the list reflects the
            // project as it was at that moment.
            if (_tableSelectorViewModel == null)
            {
                _tableSelectorViewModel = new TableSelectorViewModel();
            }
        }

        #endregion

        #region FieldSelectorViewModel

        /// <summary>
        /// Gets the FieldSelectorViewModel property.
        /// </summary>
        public static FieldSelectorViewModel FieldSelectorViewModelStatic
        {
            get
            {
                if (_fieldSelectorViewModel == null)
                {
                    CreateFieldSelectorViewModel();
                }

                return _fieldSelectorViewModel;
            }
        }

        public FieldSelectorViewModel FieldSelectorViewModel
        {
            get
            {
                return FieldSelectorViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the FieldSelectorViewModel property.
        /// </summary>
        public static void ClearFieldSelectorViewModel()
        {
            _fieldSelectorViewModel.Cleanup();
            _fieldSelectorViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the FieldSelectorViewModel property.
        /// </summary>
        public static void CreateFieldSelectorViewModel()
        {
            if (_fieldSelectorViewModel == null)
            {
                _fieldSelectorViewModel = new FieldSelectorViewModel();
            }
        }

        #endregion

        #region EnumSelectorViewModel

        /// <summary>
        /// Gets the EnumSelectorViewModel property.
        /// </summary>
        public static EnumSelectorViewModel EnumSelectorViewModelStatic
        {
            get
            {
                if (_enumSelectorViewModel == null)
                {
                    CreateEnumSelectorViewModel();
                }

                return _enumSelectorViewModel;
            }
        }

        public EnumSelectorViewModel EnumSelectorViewModel
        {
            get
            {
                return EnumSelectorViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the EnumSelectorViewModel property.
        /// </summary>
        public static void ClearEnumSelectorViewModel()
        {
            _enumSelectorViewModel.Cleanup();
            _enumSelectorViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the EnumSelectorViewModel property.
        /// </summary>
        public static void CreateEnumSelectorViewModel()
        {
            if (_enumSelectorViewModel == null)
            {
                _enumSelectorViewModel = new EnumSelectorViewModel();
            }
        }

        #endregion

        #region PublishViewModel

        /// <summary>
        /// Gets the PublishViewModel property.
        /// </summary>
        public static PublishViewModel PublishViewModelStatic
        {
            get
            {
                if (_publishViewModel == null)
                {
                    CreatePublishViewModel();
                }

                return _publishViewModel;
            }
        }

        public PublishViewModel PublishViewModel
        {
            get
            {
                return PublishViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the PublishViewModel property.
        /// </summary>
        public static void ClearPublishViewModel()
        {
            _publishViewModel.Cleanup();
            _publishViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the PublishViewModel property.
        /// </summary>
        public static void CreatePublishViewModel()
        {
            if (_publishViewModel == null)
            {
                _publishViewModel = new PublishViewModel();
            }
        }

        #endregion

        #region AddEditInheritedTypeViewModel

        /// <summary>
        /// Gets the AddEditInheritedTypeViewModel property.
        /// </summary>
        public static AddEditInheritedTypeViewModel AddEditInheritedTypeViewModelStatic
        {
            get
            {
                if (_addEditInheritedTypeViewModel == null)
                {
                    CreateAddEditInheritedTypeViewModel();
                }

                return _addEditInheritedTypeViewModel;
            }
        }

        public AddEditInheritedTypeViewModel AddEditInheritedTypeViewModel
        {
            get
            {
                return AddEditInheritedTypeViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the AddEditInheritedTypeViewModel property.
        /// </summary>
        public static void ClearAddEditInheritedTypeViewModel()
        {
            _addEditInheritedTypeViewModel.Cleanup();
            _addEditInheritedTypeViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the AddEditInheritedTypeViewModel property.
        /// </summary>
        public static void CreateAddEditInheritedTypeViewModel()
        {
            if (_addEditInheritedTypeViewModel == null)
            {
                _addEditInheritedTypeViewModel = new AddEditInheritedTypeViewModel();
            }
        }

        #endregion

        #region InheritedTypeSelectorViewModel

        /// <summary>
        /// Gets the InheritedTypeSelectorViewModel property.
        /// </summary>
        public static InheritedTypeSelectorViewModel InheritedTypeSelectorViewModelStatic
        {
            get
            {
                if (_inheritedTypeSelectorViewModel == null)
                {
                    CreateInheritedTypeSelectorViewModel();
                }

                return _inheritedTypeSelectorViewModel;
            }
        }

        public InheritedTypeSelectorViewModel InheritedTypeSelectorViewModel
        {
            get
            {
                return InheritedTypeSelectorViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the InheritedTypeSelectorViewModel property.
        /// </summary>
        public static void ClearInheritedTypeSelectorViewModel()
        {
            _inheritedTypeSelectorViewModel.Cleanup();
            _inheritedTypeSelectorViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the InheritedTypeSelectorViewModel property.
        /// </summary>
        public static void CreateInheritedTypeSelectorViewModel()
        {
            if (_inheritedTypeSelectorViewModel == null)
            {
                _inheritedTypeSelectorViewModel = new InheritedTypeSelectorViewModel();
            }
        }

        #endregion

        #region MultiFieldSelectorViewModel

        /// <summary>
        /// Gets the MultiFieldSelectorViewModel property.
        /// </summary>
        public static MultiFieldSelectorViewModel MultiFieldSelectorViewModelStatic
        {
            get
            {
                if (_multiFieldSelectorViewModel == null)
                {
                    CreateMultiFieldSelectorViewModel();
                }

                return _multiFieldSelectorViewModel;
            }
        }

        public MultiFieldSelectorViewModel MultiFieldSelectorViewModel
        {
            get
            {
                return MultiFieldSelectorViewModelStatic;
            }
        }

        /// <summary>
        /// Provides a deterministic way to delete the MultiFieldSelectorViewModel property.
        /// </summary>
        public static void ClearMultiFieldSelectorViewModel()
        {
            // Requires an existing instance, like the other Clear methods.
            _multiFieldSelectorViewModel.Cleanup();
            _multiFieldSelectorViewModel = null;
        }

        /// <summary>
        /// Provides a deterministic way to create the MultiFieldSelectorViewModel property.
        /// </summary>
        public static void CreateMultiFieldSelectorViewModel()
        {
            if (_multiFieldSelectorViewModel == null)
            {
                _multiFieldSelectorViewModel = new MultiFieldSelectorViewModel();
            }
        }

        #endregion
    }
}
