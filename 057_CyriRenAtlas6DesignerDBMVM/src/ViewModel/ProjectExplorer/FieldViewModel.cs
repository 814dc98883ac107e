using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using ServerResources = CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{

    /// <summary>
    /// Field view model class definition
    /// </summary>
    public class FieldViewModel : EntityBaseViewModel
    {
        #region "Fields"

        readonly ServerResources.Model.Field _field;

        private EnumViewModel _enumViewModel;

        private InheritedTypeViewModel _inheritedTypeViewModel;

        #endregion

        #region "Construction"

        /// <summary>
        /// Initializes a new instance of the FieldViewModel class
        /// </summary>
        /// <param name="entityDefViewModel"></param>
        /// <param name="field"></param>

        public FieldViewModel(EntityDefinitionViewModel entityDefViewModel, ServerResources.Model.Field field)
        {
            EntityDefViewModel = entityDefViewModel;
            _field = field;
            // The enum and inherited type are resolved by name from lists returned through the
            // messenger. Nothing happens if no handler answers.
            if (!string.IsNullOrEmpty(_field.EnumType))
            {
                Messenger.Default.Send(
                    new NotificationMessageAction<IList<EnumViewModel>>(null,
                        enumViewModelList =>
                        {
                            // FirstOrDefault leaves EnumType null when no enum has a matching
                            // name.
                            if (enumViewModelList.Count > 0)
                                EnumType =
                                    enumViewModelList.FirstOrDefault(
                                        enumViewModel => enumViewModel.Name.Equals(_field.EnumType));
                        }),
                    ServerResources.Constants.MessageToken.LoadEnumListForEnumViewModelRequested);
            }

            if (!string.IsNullOrEmpty(_field.InheritedType))
            {
                Messenger.Default.Send(
                    new NotificationMessageAction<IList<InheritedTypeViewModel>>(null,
                        inheritedTypeViewModelList =>
                        {
                            // FirstOrDefault, like the enum lookup, leaves InheritedType null if
                            // the list has no entry with a matching name.
                            if (inheritedTypeViewModelList.Count > 0)
                                InheritedType =
                                    inheritedTypeViewModelList.FirstOrDefault(
                                        inheritedTypeViewModel =>
                                            inheritedTypeViewModel.Name.Equals(_field.InheritedType));
                        }),
                    ServerResources.Constants.MessageToken.LoadInheritedTypeListForInheritTypeViewModelRequested);
            }
        }

        #endregion
        #region "Properties"

        /// <summary>
        /// Gets the entity def view model.
        /// </summary>
        /// <value>The entity def view model.</value>
        public EntityDefinitionViewModel EntityDefViewModel { get; private set; }

        /// <summary>
        /// Gets the field.
        /// </summary>
        /// <value>The field.</value>
        public ServerResources.Model.Field Field
        {
            get
            {
                return _field;
            }
        }


        /// <summary>
        /// The name always comes from the model. Assignments are ignored.
        /// </summary>
        public override string Name
        {
            get
            {
                return _field.Name;
            }
            set
            {
            }
        }


        public string Type
        {
            get
            {
                return _field.Type;
            }
        }

        /// <summary>
        /// Gets the length of the max.
        /// </summary>
        /// <value>The length of the max.</value>

        public int MaxLength
        {
            get
            {
                return _field.MaxLength;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is primary key.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is primary key; otherwise, <c>false</c>.
        /// </value>

        public bool IsPrimaryKey
        {
            get
            {
                return _field.IsPrimaryKey;
            }
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>The label.</value>

        public override ServerResources.Model.Label Label
        {
            get
            {
                return _field.Label;
            }
            set
            {
                // DisplayedLabel is raised as well, because a new label changes what it shows.
                _field.Label = value;
                RaisePropertyChanged(() => Label);
                RaisePropertyChanged(() => DisplayedLabel);
            }
        }

        /// <summary>
        /// Gets the type of the enumeration.
        /// </summary>
        /// <value>
        /// The type of the enumeration.
        /// </value>

        public EnumViewModel EnumType
        {
            get { return _enumViewModel; }
            set
            {
                if (_enumViewModel != value)
                {
                    // The field leaves the old enum's FieldViewModelList before it joins the new
                    // one, so it is listed under only one enum.
                    if (_enumViewModel != null)
                    {
                        _enumViewModel.FieldViewModelList.Remove(this);
                    }
                    _enumViewModel = value;
                    if (_enumViewModel != null)
                    {
                        _enumViewModel.FieldViewModelList.Add(this);
                    }
                    // The model stores only the enum name, or null when the enum is cleared.
                    _field.EnumType = _enumViewModel == null ? null : _enumViewModel.Name;
                    RaisePropertyChanged(() => EnumType);
                }
            }
        }

        /// <summary>
        /// Gets the type of the inherited.
        /// </summary>
        /// <value>
        /// The type of the inherited.
        /// </value>
        public InheritedTypeViewModel InheritedType
        {
            get { return _inheritedTypeViewModel; }
            set
            {
                if (_inheritedTypeViewModel != value)
                {
                    if (_inheritedTypeViewModel != null)
                    {
                        // The same membership rule as EnumType applies, here for inherited types.
                        _inheritedTypeViewModel.FieldViewModelList.Remove(this);
                    }
                    _inheritedTypeViewModel = value;
                    if (_inheritedTypeViewModel != null)
                    {
                        _inheritedTypeViewModel.FieldViewModelList.Add(this);
                    }
                    _field.InheritedType = _inheritedTypeViewModel == null ? null : _inheritedTypeViewModel.Name;
                    RaisePropertyChanged(() => InheritedType);
                }
            }
        }

        #endregion

        #region "Methods"

        internal FieldViewModel Clone()
        {
            // This is a shallow copy, so the clone shares _field and the enum and inherited type
            // view models with the source.
            return (FieldViewModel) MemberwiseClone();
        }

        #endregion

    }
}
