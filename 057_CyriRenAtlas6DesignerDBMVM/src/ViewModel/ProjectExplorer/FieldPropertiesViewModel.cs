using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.ManagementStudio.Shared;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    /// <summary>
    /// ViewModel for editing multiple <seealso cref="FieldViewModel"/>. <br/>
    /// Displays as "common" values if a property is the same for all selected items and null otherwise.<br/>
    /// When setting a value, it is set for all items.
    /// </summary>
    public class FieldPropertiesViewModel : ViewModelBase
    {
        /// <summary>
        /// Items to edit
        /// </summary>
        public IList<FieldViewModel> Items => _items;
        /// <summary>
        /// Items to edit
        /// </summary>
        private readonly List<FieldViewModel> _items = new List<FieldViewModel>();

        /// <summary>
        /// Pickers are requested through the Messenger. The picker answers by invoking the callback
        /// carried in the message, which applies the choice to every item.
        /// </summary>
        public FieldPropertiesViewModel()
        {
            SelectLabelCommand = new RelayCommand(() =>
            {
                Messenger.Default.Send(new AtlasNotificationMessageAction<object, Label>(null, null,
                    SetLabels), Constants.MessageToken.SelectLabel);
            });
            // Clear commands are enabled as soon as any one item has a value, even if the others
            // do not.
            ClearLabelCommand = new RelayCommand(ClearLabels, CanClearLabels);
            // Enum types are offered only when every selected item has type "int".
            SelectEnumTypeCommand = new RelayCommand(() =>
            {
                Messenger.Default.Send(new AtlasNotificationMessageAction<ViewModelBase, EnumViewModel>(this, null, SetEnumTypes), Constants.MessageToken.SelectEnumType);
            }, CanSetEnumTypes);
            ClearEnumTypeCommand = new RelayCommand(ClearEnumTypes, CanClearEnumTypes);
            // Selecting an inherited type has no CanExecute, so it is always enabled.
            SelectInheritedTypeCommand = new RelayCommand(() =>
            {
                Messenger.Default.Send(new AtlasNotificationMessageAction<ViewModelBase, InheritedTypeViewModel>(this, null, SetInheritedTypes), Constants.MessageToken.SelectInheritedType);
            });
            ClearInheritedTypeCommand = new RelayCommand(ClearInheritedTypes, CanClearInheritedTypes);
        }

        /// <summary>
        /// Selects a label for all items
        /// </summary>
        /// <param name="label">Selected label</param>
        private void SetLabels(Label label)
        {
            foreach (var item in _items)
            {
                item.Label = label;
            }

            // Only the aggregated Label is raised, since no other common value depends on labels.
            RaisePropertyChanged(() => Label);
        }
        private bool CanClearLabels()
        {
            return _items.Any(item => item.Label != null);
        }

        private void ClearLabels()
        {
            foreach (var item in _items)
            {
                item.Label = null;
            }

            RaisePropertyChanged(() => Label);
        }

        private bool CanSetEnumTypes()
        {
            // With no items, All returns true, so the command is enabled on an empty selection.
            return _items.All(item => item.Type.Equals("int"));
        }

        private void SetEnumTypes(EnumViewModel enumType)
        {
            foreach (var item in _items)
            {
                item.EnumType = enumType;
            }

            RaisePropertyChanged(() => EnumType);
        }
        private bool CanClearEnumTypes()
        {
            return _items.Any(item => item.EnumType != null);
        }

        private void ClearEnumTypes()
        {
            foreach (var item in _items)
            {
                item.EnumType = null;
            }

            RaisePropertyChanged(() => EnumType);
        }

        private void SetInheritedTypes(InheritedTypeViewModel inheritedType)
        {
            foreach (var item in _items)
            {
                item.InheritedType = inheritedType;
            }

            RaisePropertyChanged(() => InheritedType);
        }

        private bool CanClearInheritedTypes()
        {
            return _items.Any(item => item.InheritedType != null);
        }

        private void ClearInheritedTypes()
        {
            foreach (var item in _items)
            {
                item.InheritedType = null;
            }

            RaisePropertyChanged(() => InheritedType);
        }

        /// <summary>
        /// Adds an item to edit
        /// </summary>
        public void Add(FieldViewModel field)
        {
            _items.Add(field);
            // Any change in membership can change every common value, so all of them are raised
            // again.
            UpdateAllProperties();
        }

        /// <summary>
        /// Removes one item
        /// </summary>
        public void Remove(FieldViewModel field)
        {
            // Removing an item that is not in the list changes nothing but still raises every
            // notification.
            _items.Remove(field);
            UpdateAllProperties();
        }

        /// <summary>
        /// Removes all items.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
            UpdateAllProperties();
        }

        /// <summary>
        /// Every aggregated property must be listed here. Otherwise the view keeps a stale common
        /// value after Add, Remove or Clear.
        /// </summary>
        private void UpdateAllProperties()
        {
            RaisePropertyChanged(() => Name);
            RaisePropertyChanged(() => TypeName);
            RaisePropertyChanged(() => MaxLength);
            RaisePropertyChanged(() => IsPrimaryKey);
            RaisePropertyChanged(() => Label);
            RaisePropertyChanged(() => EnumType);
            RaisePropertyChanged(() => InheritedType);
        }

        /// <summary>
        /// Sets a new <see cref="InheritedType"/> to all items
        /// </summary>
        /// <param name="inheritedType">New <see cref="InheritedType"/> value</param>
        public void SetInheritedType(InheritedTypeViewModel inheritedType)
        {
            foreach (var field in _items)
            {
                field.InheritedType = inheritedType;
            }

            RaisePropertyChanged(() => InheritedType);
        }

        /// <summary>
        /// Sets a new <see cref="Label"/> value to all items
        /// </summary>
        /// <param name="label">New <see cref="Label"/> value</param>
        public void SetLabel(Label label)
        {
            foreach (var field in _items)
            {
                field.Label = label;
            }

            RaisePropertyChanged(() => Label);
        }

        /// <summary>
        /// Sets a new <see cref="EnumType"/> value to all items
        /// </summary>
        /// <param name="enumVm">New <see cref="EnumType"/> value</param>
        public void SetEnumType(EnumViewModel enumVm)
        {
            foreach (var field in _items)
            {
                field.EnumType = enumVm;
            }

            RaisePropertyChanged(() => EnumType);
        }

        /// <summary>
        /// Returns a <see cref="string"/> value if all items share a common value, else null
        /// </summary>
        public string Name
        {
            get
            {
                // Null marks "no value yet", so a null Name is skipped rather than compared. Names
                // [null, "A"] give "A", but ["A", null] give null. No items give null.
                string value = null;
                foreach (var item in _items)
                {
                    // string.Compare is case-sensitive, so "name" and "Name" count as different.
                    if (value == null)
                        value = item.Name;
                    else
                        if (string.Compare(value, item.Name) != 0)
                        {
                            value = null;
                            break;
                        }
                }
                return value;
            }
        }

        /// <summary>
        /// Returns a <see cref="string"/> value if all items share a common value, else null
        /// </summary>
        public string TypeName
        {
            get
            {
                string value = null;
                foreach (var item in _items)
                {
                    if (value == null)
                    {
                        value = item.Type;
                    }
                    else
                        if (string.Compare(value, item.Type) != 0)
                        {
                            value = null;
                            break;
                        }
                }
                return value;
            }
        }

        /// <summary>
        /// Returns a <see cref="Nullable{Int32}"/> value if all items share a common value, else null
        /// </summary>
        public int? MaxLength
        {
            get
            {
                // Same null-as-unset rule as Name: lengths [null, 50] give 50, while [50, null]
                // give null.
                int? value = null;
                foreach (var item in _items)
                {
                    if (value == null)
                    {
                        value = item.MaxLength;
                    }
                    else
                        if (value != item.MaxLength)
                        {
                            value = null;
                            break;
                        }
                }
                return value;
            }
        }

        /// <summary>
        /// Returns a <see cref="Nullable{Boolean}"/> value if all items share a common value, else null
        /// </summary>
        public bool? IsPrimaryKey
        {
            get
            {
                // Null means either no items or flags that differ between items.
                bool? value = null;
                foreach (var item in _items)
                {
                    if (value == null)
                    {
                        value = item.IsPrimaryKey;
                    }
                    else
                        if (value != item.IsPrimaryKey)
                        {
                            value = null;
                            break;
                        }
                }
                return value;
            }
        }

        /// <summary>
        /// Returns <see cref="string"/> value if all items share a common value, else null
        /// </summary>
        public string Label
        {
            get
            {
                string value = null;
                // Unlike Name, a flag marks the first item, so a missing label counts as a value.
                // Labels [null, "A"] give null, and [null, null] match as null.
                bool first = true;
                foreach (var item in _items)
                {
                    var label = item.Label?.LabelValue;
                    // The != test covers two nulls and identical strings. Compare then also
                    // accepts strings that are equal under the current culture.
                    if (first)
                        value = label;
                    else
                        if (label != value && string.Compare(value, label) != 0)
                        {
                            value = null;
                            break;
                        }
                    first = false;
                }
                return value;
            }
        }

        /// <summary>
        /// Returns <see cref="string"/> value if all items share a common value, else null
        /// </summary>
        public string EnumType
        {
            get
            {
                string value = null;
                var first = true;
                foreach (var item in _items)
                {
                    // Matching is on DisplayedLabel, so two different enum types showing the same
                    // text count as common.
                    var label = item.EnumType?.DisplayedLabel;
                    if (first)
                        value = label;
                    else
                        if (label != value && string.Compare(value, label) != 0)
                        {
                            value = null;
                            break;
                        }
                    first = false;
                }
                return value;
            }
        }

        /// <summary>
        /// Returns <see cref="string"/> value if all items share a common value, else null
        /// </summary>
        public string InheritedType
        {
            get
            {
                string value = null;
                var first = true;
                foreach (var item in _items)
                {
                    // Same rule as EnumType: matching is on DisplayedLabel, not on identity.
                    var label = item.InheritedType?.DisplayedLabel;
                    if (first)
                        value = label;
                    else
                        if (label != value && string.Compare(value, label) != 0)
                        {
                            value = null;
                            break;
                        }
                    first = false;
                }
                return value;
            }
        }

        public RelayCommand SelectLabelCommand { get; private set; }
        public RelayCommand ClearLabelCommand { get; private set; }
        public RelayCommand SelectEnumTypeCommand { get; private set; }
        public RelayCommand ClearEnumTypeCommand { get; private set; }
        public RelayCommand SelectInheritedTypeCommand { get; private set; }
        public RelayCommand ClearInheritedTypeCommand { get; private set; }
    }
}
