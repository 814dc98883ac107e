/*
 * Keeps the properties pane in step with tree selection. A message carries each selected or
 * deselected node, and the node is added to or removed from a collection kept for its exact type.
 * DisplayType picks the editor and CurrentViewModel holds its data. Fields are gathered into one
 * FieldPropertiesViewModel, so several can be edited together. Every other type shows the single
 * node itself. Setting DisplayType to None also clears CurrentViewModel. A close-tab message, or a
 * node of any other type, empties everything.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    public class PropertiesExplorerViewModel : ViewModelBase
    {
        public PropertiesExplorerViewModel()
        {
            // The node's IsSelected flag, read in LoadObjectProperties, tells whether the message
            // is a selection or a deselection.
            Messenger.Default.Register<BaseTreeNodeViewModel>(this,
                Constants.MessageToken.PropertiesExplorerOpen, LoadObjectProperties);

            Messenger.Default.Register<string>(this, Constants.MessageToken.CloseDisplayedPropertyTab, msg => { ClearAll(); });
        }

        /// <summary>
        /// Types are compared exactly, so a subclass of a listed view model reaches the final else
        /// and clears everything.
        /// </summary>
        private void LoadObjectProperties(BaseTreeNodeViewModel obj)
        {
            if (obj.GetType() == typeof(FieldViewModel))
            {
                if (!obj.IsSelected)
                {
                    _fieldPropertiesVm.Remove((FieldViewModel) obj);
                    // Fields hide the pane only when the last selected field is removed; the other
                    // branches set None at once.
                    if (_fieldPropertiesVm.Items.Count == 0)
                    {
                        DisplayType = PropertiesExplorerType.None;
                    }
                }
                else
                {
                    _fieldPropertiesVm.Add((FieldViewModel) obj);
                    DisplayType = PropertiesExplorerType.FieldViewModel;
                    // The shared field aggregate, not the single field, becomes the current view
                    // model.
                    CurrentViewModel = _fieldPropertiesVm;
                }
            }
            else if (obj.GetType() == typeof(EntityDefinitionViewModel))
            {
                if (!obj.IsSelected)
                {
                    _entDefs.Remove((EntityDefinitionViewModel) obj);
                    // Deselecting one of two selected entities sets None and nulls
                    // CurrentViewModel, even though the other entity stays in _entDefs.
                    DisplayType = PropertiesExplorerType.None;
                }
                else
                {
                    _entDefs.Add((EntityDefinitionViewModel) obj);
                    DisplayType = PropertiesExplorerType.EntityDefinitionViewModel;
                    CurrentViewModel = obj;
                }
            }
            else if (obj.GetType() == typeof(EnumViewModel))
            {
                if (!obj.IsSelected)
                {
                    _enumDefs.Remove((EnumViewModel) obj);
                    DisplayType = PropertiesExplorerType.None;
                }
                else
                {
                    _enumDefs.Add((EnumViewModel) obj);
                    DisplayType = PropertiesExplorerType.EnumDefinitionViewModel;
                    CurrentViewModel = obj;
                }
            }
            else if (obj.GetType() == typeof(EnumValueViewModel))
            {
                if (!obj.IsSelected)
                {
                    _enumValues.Remove((EnumValueViewModel) obj);
                    DisplayType = PropertiesExplorerType.None;
                }
                else
                {
                    _enumValues.Add((EnumValueViewModel) obj);
                    DisplayType = PropertiesExplorerType.EnumValueViewModel;
                    CurrentViewModel = obj;
                }
            }
            else if (obj.GetType() == typeof(InheritedTypeViewModel))
            {
                if (!obj.IsSelected)
                {
                    _inheritedTypes.Remove((InheritedTypeViewModel) obj);
                    DisplayType = PropertiesExplorerType.None;
                }
                else
                {
                    _inheritedTypes.Add((InheritedTypeViewModel) obj);
                    DisplayType = PropertiesExplorerType.InheritedTypeViewModel;
                    CurrentViewModel = obj;
                }
            }
            else if (obj.GetType() == typeof(EntityRelationshipViewModel))
            {
                if (!obj.IsSelected)
                {
                    _entityRelationships.Remove((EntityRelationshipViewModel) obj);
                    DisplayType = PropertiesExplorerType.None;
                }
                else
                {
                    _entityRelationships.Add((EntityRelationshipViewModel) obj);
                    DisplayType = PropertiesExplorerType.EntityRelationshipViewModel;
                    CurrentViewModel = obj;
                }
            }
            else
            {
                // This runs for selections and deselections alike.
                ClearAll();
            }
        }

        /// <summary>
        /// If DisplayType is already None, the setter does nothing, so CurrentViewModel is left as
        /// it is.
        /// </summary>
        private void ClearAll()
        {
            _fieldPropertiesVm.Clear();
            _entDefs.Clear();
            _enumDefs.Clear();
            _enumValues.Clear();
            _inheritedTypes.Clear();
            _entityRelationships.Clear();
            DisplayType = PropertiesExplorerType.None;
        }

        public ViewModelBase CurrentViewModel
        {
            get { return _currentViewModel; }
            set
            {
                // Compares references, so assigning the same instance again raises no
                // notification.
                if (_currentViewModel != value)
                {
                    _currentViewModel = value;
                    RaisePropertyChanged(() => CurrentViewModel);
                }
            }
        }

        public PropertiesExplorerType DisplayType
        {
            get { return _displayType; }
            // Both notifications are raised before CurrentViewModel is cleared, because
            // TypeDisplayName depends on _displayType.
            set
            {
                if (_displayType != value)
                {
                    _displayType = value;
                    RaisePropertyChanged(() => DisplayType);
                    RaisePropertyChanged(() => TypeDisplayName);

                    if (value == PropertiesExplorerType.None) CurrentViewModel = null;
                }
            }
        }

        /// <summary>
        /// Null for None or any value not listed in the switch.
        /// </summary>
        public string TypeDisplayName
        {
            get
            {
                string retVal = null;

                switch (_displayType)
                {
                    case PropertiesExplorerType.EntityDefinitionViewModel:
                        retVal = "Entity";
                        break;
                    case PropertiesExplorerType.EntityRelationshipViewModel:
                        retVal = "Entity Relationship";
                        break;
                    case PropertiesExplorerType.EnumDefinitionViewModel:
                        retVal = "Enum Type";
                        break;
                    case PropertiesExplorerType.EnumValueViewModel:
                        retVal = "Enum Value";
                        break;
                    case PropertiesExplorerType.FieldViewModel:
                        retVal = "Field";
                        break;
                    case PropertiesExplorerType.InheritedTypeViewModel:
                        retVal = "Inherited Type";
                        break;
                }
                return retVal;
            }
            // The assigned value is ignored; setting the property only raises a change
            // notification.
            set { RaisePropertyChanged(() => TypeDisplayName); }
        }

        /// <summary>
        /// The getters below expose the same collection instances for the whole life of the view
        /// model, so bindings see every later change.
        /// </summary>
        public FieldPropertiesViewModel FieldProperties
        {
            get { return _fieldPropertiesVm; }
        }

        public ObservableCollection<EntityDefinitionViewModel> EntityDefinitionsList
        {
            get { return _entDefs; }
        }

        public ObservableCollection<EnumViewModel> EnumDefinitionsList
        {
            get { return _enumDefs; }
        }

        public ObservableCollection<EnumValueViewModel> EnumValuesList
        {
            get { return _enumValues; }
        }

        public ObservableCollection<EntityRelationshipViewModel> EntityRelationshipsList
        {
            get { return _entityRelationships; }
        }

        public ObservableCollection<InheritedTypeViewModel> InheritedTypesList
        {
            get { return _inheritedTypes; }
        }

        private ViewModelBase _currentViewModel;
        private PropertiesExplorerType _displayType;


        private readonly FieldPropertiesViewModel _fieldPropertiesVm = new FieldPropertiesViewModel();
        private readonly ObservableCollection<EntityDefinitionViewModel> _entDefs = new ObservableCollection<EntityDefinitionViewModel>();
        private readonly ObservableCollection<EnumViewModel> _enumDefs = new ObservableCollection<EnumViewModel>();
        private readonly ObservableCollection<EnumValueViewModel> _enumValues = new ObservableCollection<EnumValueViewModel>();
        private readonly ObservableCollection<EntityRelationshipViewModel> _entityRelationships = new ObservableCollection<EntityRelationshipViewModel>();
        private readonly ObservableCollection<InheritedTypeViewModel> _inheritedTypes = new ObservableCollection<InheritedTypeViewModel>();
    }
}
