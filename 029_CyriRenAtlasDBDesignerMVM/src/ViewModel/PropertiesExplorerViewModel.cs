/*
 * Holds the single item shown in a properties pane and edits its label, enum type and inherited
 * type. Each load message has a handler that replaces the contents of one single-item collection
 * and then sets DisplayType, which names the collection that is current. DisplayType changes are
 * raised to bindings and also rebroadcast. Commands either broadcast this class's type under a
 * selector token or write directly to the current item. Picked labels, enums and inherited types
 * come back through further messages and land on index 0 of the collection that DisplayType names,
 * so a collection must be filled before its kind is made current.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer;
using Label = CyriRen.Atlas.DBDesigner.MVM.Model.Label;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    /// <summary>
    /// The load handlers clear, add, then set DisplayType, in that order. So whenever DisplayType
    /// names a kind, that kind's collection holds exactly one item, and the index 0 reads below
    /// stay in range.
    /// </summary>
    public class PropertiesExplorerViewModel: ViewModelBase
    {
        #region Constructors
        public PropertiesExplorerViewModel()
        {
            // Has no CanExecute check, so it stays enabled for every DisplayType. It only sends
            // this object's runtime type under the label-selector token. The chosen label comes
            // back through SendSelectedLabelItemToPropertiesExplorer to SetLabel.
            SelectLabelCommand
                = new RelayCommand(
                    () =>
                        Messenger.Default.Send(GetType(),
                            Constants.MessageToken.CreateLabelSelectorView));
            // Enabled only for a shown field whose Type string is exactly "int". For example, Type
            // "int" enables it, while "Int" or "long" does not, because string.Equals is
            // case-sensitive. The chosen enum comes back through
            // SendActiveEnumToPropertiesViewModel to SetEnumType.
            SelectEnumTypeCommand
                = new RelayCommand(
                    () =>
                        Messenger.Default.Send(GetType(),
                            Constants.MessageToken.CreateEnumSelectorView),
                    () =>
                        DisplayType == PropertiesExplorerType.FieldViewModel &&
                            FieldViewModel[0].Type.Equals("int"));
            // Uses the same condition as selecting an enum. Passing null through SetEnumType
            // removes the field's enum type.
            ClearEnumTypeCommand
                = new RelayCommand(
                    () =>
                        SetEnumType(null),
                    () =>
                        DisplayType == PropertiesExplorerType.FieldViewModel &&
                            FieldViewModel[0].Type.Equals("int"));
            // Any shown field may pick an inherited type, and the pick comes back under
            // SendActiveInheritedType.
            SelectInheritedTypeCommand
                = new RelayCommand(
                    () =>
                        Messenger.Default.Send(GetType(),
                            Constants.MessageToken.CreateInheritedTypeSelectorView),
                    () =>
                        DisplayType == PropertiesExplorerType.FieldViewModel);
            // Writes null straight to the shown field instead of going through a setter method.
            // When run through the command, the CanExecute check means a field is loaded at index
            // 0.
            ClearInheritedTypeCommand
                = new RelayCommand(
                    () =>
                        FieldViewModel[0].InheritedType = null,
                    () =>
                        DisplayType == PropertiesExplorerType.FieldViewModel);
            // Has no CanExecute check. SetLabel(null) clears the label of whichever item
            // DisplayType names, and does nothing for a DisplayType with no case there.
            ClearLabelCommand
                = new RelayCommand(
                    () =>
                        SetLabel(null));
            // Clear before Add keeps a single item. DisplayType is set last, so anything reacting
            // to the change already finds the new item in place.
            Messenger.Default.Register<ProjectExplorer.EntityDefinitionViewModel>(
                this,
                Constants.MessageToken.LoadEntityDefinitionProperties,
                (entDefViewModel) =>
                            {
                                EntDefViewModel.Clear();
                                EntDefViewModel.Add(entDefViewModel);
                                DisplayType = PropertiesExplorerType.EntityDefinitionViewModel;
                            });
            Messenger.Default.Register<ProjectExplorer.FieldViewModel>(
                this,
                Constants.MessageToken.LoadFieldProperties,
                (fieldViewModel) =>
                            {
                                FieldViewModel.Clear();
                                FieldViewModel.Add(fieldViewModel);
                                DisplayType = PropertiesExplorerType.FieldViewModel;
                            });
            Messenger.Default.Register<EnumViewModel>(
                this,
                Constants.MessageToken.LoadEnumDefinitionProperties,
                (enumDefViewModel) =>
                            {
                                EnumDefViewModel.Clear();
                                EnumDefViewModel.Add(enumDefViewModel);
                                DisplayType = PropertiesExplorerType.EnumDefinitionViewModel;
                            });
            Messenger.Default.Register<EnumValueViewModel>(
                this,
                Constants.MessageToken.LoadEnumValueProperties,
                (enumValueViewModel) =>
                            {
                                EnumValueViewModel.Clear();
                                EnumValueViewModel.Add(enumValueViewModel);
                                DisplayType = PropertiesExplorerType.EnumValueViewModel;
                            });
            Messenger.Default.Register<InheritedTypeViewModel>(
                this,
                Constants.MessageToken.LoadInheritedTypeProperties,
                (inheritedTypeViewModel) =>
                            {
                                InheritedTypeViewModel.Clear();
                                InheritedTypeViewModel.Add(inheritedTypeViewModel);
                                DisplayType = PropertiesExplorerType.InheritedTypeViewModel;
                            });
            // A new entity list makes every earlier selection stale. DisplayType is reset to None
            // unless it names the relationship kind, whose collection is kept.
            Messenger.Default.Register<string>(
                this,
                Constants.MessageToken.LoadEntityList,
                (filename) =>
                            {
                                EntDefViewModel.Clear();
                                FieldViewModel.Clear();
                                EnumDefViewModel.Clear();
                                EnumValueViewModel.Clear();
                                InheritedTypeViewModel.Clear();
                                if (DisplayType != PropertiesExplorerType.EntityRelationshipViewModel)
                                    DisplayType = PropertiesExplorerType.None;
                            });
            Messenger.Default.Register<EntityRelationshipViewModel>(
                this,
                Constants.MessageToken.LoadEntityRelationshipProperties,
                (entityRelationshipViewModel) =>
                            {
                                EntityRelationshipViewModel.Clear();
                                EntityRelationshipViewModel.Add(entityRelationshipViewModel);
                                DisplayType = PropertiesExplorerType.EntityRelationshipViewModel;
                            });
            // Passed as a method group: a received label goes to the item DisplayType names, or
            // nowhere if no case matches.
            Messenger.Default.Register<Model.Label>(this,
                Constants.MessageToken.SendSelectedLabelItemToPropertiesExplorer,
                SetLabel);
            // Only hides the pane. The collections keep their items until a later load of the same
            // kind replaces them.
            Messenger.Default.Register<string>(
                this,
                Constants.MessageToken.ClearPropertiesPane,
                (msg) =>
                            {
                                DisplayType = PropertiesExplorerType.None;
                            });
            // A received enum is applied only while a field is shown; for any other DisplayType,
            // SetEnumType ignores it.
            Messenger.Default.Register<EnumViewModel>(
                this,
                Constants.MessageToken.SendActiveEnumToPropertiesViewModel,
                SetEnumType);
            // Unlike the enum path, this handler does not check DisplayType and writes to the
            // first field item directly, so it needs a field to be loaded when the message
            // arrives.
            Messenger.Default.Register<InheritedTypeViewModel>(
                this,
                Constants.MessageToken.SendActiveInheritedType,
                (inheritedTypeViewModel) =>
                            {
                                FieldViewModel[0].InheritedType = inheritedTypeViewModel;
                            });
        }
        #endregion

        #region DisplayType
        /// <summary>
        /// The <see cref="DisplayType" /> property's name.
        /// </summary>
        public const string DisplayTypePropertyName = "DisplayType";

        /// <summary>
        /// Starts at the enum's default value until a load handler or a clear message sets it.
        /// </summary>
        private PropertiesExplorerType _displayType;

        /// <summary>
        /// Kind of item shown in the properties explorer.
        /// </summary>
        public PropertiesExplorerType DisplayType
        {
            get
            {
                return _displayType;
            }

            set
            {
                // Equal assignments are ignored. A repeat load of the same kind therefore raises
                // no PropertyChanged and sends no PropertiesExplorerDisplayTypeChanged message,
                // even though the collection's item was swapped; only the collection's own change
                // notification fires.
                if (_displayType != value)
                {
                    _displayType = value;
                    RaisePropertyChanged(DisplayTypePropertyName);
                    // Listeners receive the new value itself as the message payload, after
                    // bindings have been notified.
                    Messenger.Default.Send(_displayType,
                        Constants.MessageToken.PropertiesExplorerDisplayTypeChanged);
                }
            }
        }
        #endregion

        #region EntDefViewModel
        /// <summary>
        /// Like the other item collections below, this holds zero or one item and is filled only by
        /// its load handler.
        /// </summary>
        private readonly ObservableCollection<ProjectExplorer.EntityDefinitionViewModel> _entDefViewModel
            = new ObservableCollection<ProjectExplorer.EntityDefinitionViewModel>();

        public ObservableCollection<ProjectExplorer.EntityDefinitionViewModel> EntDefViewModel
        {
            get
            {
                return _entDefViewModel;
            }
        }
        #endregion

        #region FieldViewModel
        private readonly ObservableCollection<ProjectExplorer.FieldViewModel> _fieldViewModel
            = new ObservableCollection<ProjectExplorer.FieldViewModel>();

        public ObservableCollection<ProjectExplorer.FieldViewModel> FieldViewModel
        {
            get
            {
                return _fieldViewModel;
            }
        }
        #endregion

        #region EnumViewModel
        private readonly ObservableCollection<EnumViewModel> _enumDefViewModel
            = new ObservableCollection<EnumViewModel>();

        public ObservableCollection<EnumViewModel> EnumDefViewModel
        {
            get
            {
                return _enumDefViewModel;
            }
        }
        #endregion

        #region InheritedTypeViewModel
        private readonly ObservableCollection<InheritedTypeViewModel> _inheritedTypeViewModel
            = new ObservableCollection<InheritedTypeViewModel>();

        public ObservableCollection<InheritedTypeViewModel> InheritedTypeViewModel
        {
            get
            {
                return _inheritedTypeViewModel;
            }
        }
        #endregion

        #region SelectLabelCommand
        /// <summary>
        /// Select label command.
        /// </summary>
        public RelayCommand
            SelectLabelCommand { get; private set; }
        #endregion

        #region SelectEnumTypeCommand
        /// <summary>
        /// Select enum type command.
        /// </summary>
        public RelayCommand
            SelectEnumTypeCommand { get; private set; }
        #endregion

        #region ClearEnumType
        /// <summary>
        /// Clear the field's enum type.
        /// </summary>
        public RelayCommand
            ClearEnumTypeCommand { get; private set; }
        #endregion

        #region SelectInheritedTypeCommand
        /// <summary>
        /// Select field inherited type command.
        /// </summary>
        public RelayCommand
            SelectInheritedTypeCommand
        { get; private set; }
        #endregion

        #region ClearInheritedType
        /// <summary>
        /// Clear the field's inherited type.
        /// </summary>
        public RelayCommand
            ClearInheritedTypeCommand
        { get; private set; }
        #endregion

        #region ClearLabelCommand
        /// <summary>
        /// Clear label command.
        /// </summary>
        public RelayCommand
            ClearLabelCommand { get; private set; }
        #endregion

        #region EnumValueViewModel
        private readonly ObservableCollection<EnumValueViewModel> _enumValueViewModel
            = new ObservableCollection<EnumValueViewModel>();

        public ObservableCollection<EnumValueViewModel> EnumValueViewModel
        {
            get
            {
                return _enumValueViewModel;
            }
        }
        #endregion

        #region EntityRelationshipViewModel
        /// <summary>
        /// LoadEntityList never clears this collection, unlike the others, so a shown relationship
        /// survives a new entity list.
        /// </summary>
        private readonly ObservableCollection<EntityRelationshipViewModel> _entityRelationshipViewModel
            = new ObservableCollection<EntityRelationshipViewModel>();

        public ObservableCollection<EntityRelationshipViewModel> EntityRelationshipViewModel
        {
            get
            {
                return _entityRelationshipViewModel;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Picks the collection from DisplayType and sets the label on its only item; a null label
        /// clears it. For a DisplayType with no case here, such as None, the call does nothing.
        /// </summary>
        public void SetLabel(Label label)
        {
            switch (DisplayType)
            {
                case PropertiesExplorerType.EntityDefinitionViewModel:
                    EntDefViewModel[0].Label = label;
                    break;
                case PropertiesExplorerType.FieldViewModel:
                    FieldViewModel[0].Label = label;
                    break;
                case PropertiesExplorerType.EnumDefinitionViewModel:
                    EnumDefViewModel[0].Label = label;
                    break;
                case PropertiesExplorerType.EnumValueViewModel:
                    EnumValueViewModel[0].Label = label;
                    break;
                case PropertiesExplorerType.EntityRelationshipViewModel:
                    EntityRelationshipViewModel[0].Label = label;
                    break;
                case PropertiesExplorerType.InheritedTypeViewModel:
                    InheritedTypeViewModel[0].Label = label;
                    break;
            }
        }

        /// <summary>
        /// Only a field can carry an enum type, so for every other DisplayType the value is
        /// discarded. ClearEnumTypeCommand calls this with null.
        /// </summary>
        public void SetEnumType(EnumViewModel enumViewModel)
        {
            switch(DisplayType)
            {
                case PropertiesExplorerType.FieldViewModel:
                    FieldViewModel[0].EnumType = enumViewModel;
                    break;
            }
        }
        #endregion
    }
}
