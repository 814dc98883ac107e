/*
 * Presents one Field of an entity in the tree, passing most values through read-only and linking
 * the field to an EnumViewModel and an InheritedTypeViewModel. On construction it asks over the
 * messenger for the current enum and inherited-type lists and resolves the names stored in the
 * field to those view models. The EnumType and InheritedType setters keep three things in step:
 * this field's reference, its membership in the target's FieldViewModelList, and the name string
 * in the Field model.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas.DBDesigner.MVM.Model;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel.ProjectExplorer
{
    /// <summary>
    /// The view model representation of field model object
    /// </summary>
    public class FieldViewModel : BaseTreeNodeViewModel
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the FieldViewModel class.
        /// </summary>
        public FieldViewModel (EntityDefinitionViewModel entityDefViewModel, Field field)
        {
            EntityDefViewModel = entityDefViewModel;
            _field = field;

            // Only a field with a stored enum name asks for the enum list. Resolution happens in
            // the callback, so it depends on a recipient of GetEnumViewModelList invoking it; an
            // empty list leaves everything unchanged.
            if (!string.IsNullOrEmpty(_field.EnumType))
            {
                Messenger.Default.Send(new NotificationMessageAction<IList<EnumViewModel>>(null,
                    (enumViewModelList) =>
                    {
                        if (enumViewModelList.Count > 0)
                        {
                            // EnumType stays null if no enum has a matching name. Assigning through
                            // EnumType also registers this field in that enum's
                            // FieldViewModelList.
                            EnumType = enumViewModelList.Where ( enumViewModel => enumViewModel.Name.Equals(_field.EnumType)).FirstOrDefault();
                        }
                    }),
                    Constants.MessageToken.GetEnumViewModelList);
            }

            // Same request-and-callback pattern for the inherited type, on
            // GetInheritedTypeViewModelList.
            if(!string.IsNullOrEmpty(_field.InheritedType))
            {
                Messenger.Default.Send(new NotificationMessageAction<IList<InheritedTypeViewModel>>(null,
                    (inheritedTypeViewModelList) =>
                    {
                        if (inheritedTypeViewModelList.Count > 0)
                        {
                            // Same lookup as for enums: the match is exact and case-sensitive, and
                            // a missing name leaves InheritedType null.
                            InheritedType = inheritedTypeViewModelList.Where(inheritedTypeViewModel => inheritedTypeViewModel.Name.Equals(_field.InheritedType)).FirstOrDefault();
                        }
                    }),
                    Constants.MessageToken.GetInheritedTypeViewModelList);
            }

        }

        #endregion

        #region Fields
        /// <summary>
        /// The field model object
        /// </summary>
        private readonly Field _field;
        /// <summary>
        /// The enumViewModel field
        /// </summary>
        private EnumViewModel _enumViewModel;
        /// <summary>
        /// The inheritedTypeViewModel field
        /// </summary>
        private InheritedTypeViewModel _inheritedTypeViewModel;
        private bool _isSelected;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the entityDefViewModel field
        /// </summary>
        public EntityDefinitionViewModel EntityDefViewModel { get; private set; }

        /// <summary>
        /// Gets the field field
        /// </summary>
        public Field Field
        {
            get { return _field; }
        }

        /// <summary>
        /// Name, Type, MaxLength and IsPrimaryKey are read-only views of the model and raise no
        /// notifications.
        /// </summary>
        public string Name
        {
            get { return _field.Name; }
        }

        public string Type
        {
            get { return _field.Type; }
        }

        public int MaxLength
        {
            get { return _field.MaxLength; }
        }

        public bool IsPrimaryKey
        {
            get { return _field.IsPrimaryKey; }
        }
        /// <summary>
        /// Gets the Label field
        /// </summary>
        public Label Label
        {
            get { return _field.Label; }

            set
            {
                // Writes and notifies without comparing against the current label.
                _field.Label = value;
                RaisePropertyChanged (LabelPropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the enumViewModel field
        /// </summary>
        public EnumViewModel EnumType
        {
            get { return _enumViewModel; }
            set
            {
                // Moves this field's registration. For example, switching from enum A to enum B
                // removes the field from A's FieldViewModelList, adds it to B's, and stores B's
                // Name in the model. Assigning the value already held does nothing, so a
                // constructor lookup that finds no match leaves the stored name in Field
                // untouched.
                if (_enumViewModel != value)
                {
                    if (_enumViewModel != null)
                    {
                        _enumViewModel.FieldViewModelList.Remove (this);
                    }
                    _enumViewModel = value;
                    if (_enumViewModel != null)
                    {
                        _enumViewModel.FieldViewModelList.Add (this);
                    }
                    // The model keeps only the enum's name as it is at this moment; a later rename
                    // of the enum does not pass through this setter.
                    _field.EnumType = _enumViewModel == null ? null : _enumViewModel.Name;
                    RaisePropertyChanged(EnumTypePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the inheritedTypeViewModel field
        /// </summary>
        public InheritedTypeViewModel InheritedType
        {
            get { return _inheritedTypeViewModel; }
            set
            {
                // Same bookkeeping as EnumType, against InheritedTypeViewModel.FieldViewModelList
                // and the model's InheritedType name.
                if (_inheritedTypeViewModel != value)
                {
                    if (_inheritedTypeViewModel != null)
                    {
                        _inheritedTypeViewModel.FieldViewModelList.Remove (this);
                    }
                    _inheritedTypeViewModel = value;
                    if (_inheritedTypeViewModel != null)
                    {
                        _inheritedTypeViewModel.FieldViewModelList.Add (this);
                    }
                    _field.InheritedType = _inheritedTypeViewModel == null ? null : _inheritedTypeViewModel.Name;
                    RaisePropertyChanged(InheritedTypePropertyName);
                }
            }
        }

        #region IsSelected

        public override bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                // Only a real change notifies and sends LoadFieldProperties, on selection and
                // deselection alike.
                if (value != this._isSelected)
                {
                    this._isSelected = value;
                    this.RaisePropertyChanged(IsSelectedPropertyName);

                    Messenger.Default.Send(this, Constants.MessageToken.LoadFieldProperties);
                }
            }
        }

        #endregion

        #endregion

        #region Public Constants

        public const string LabelPropertyName = "Label";
        public const string EnumTypePropertyName = "EnumType";
        public const string InheritedTypePropertyName = "InheritedType";
        #endregion
    }
}
