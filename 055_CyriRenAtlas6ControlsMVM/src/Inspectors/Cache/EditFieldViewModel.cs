/*
 * Drives a step-through editor over a list of field view models, where the active field is the one
 * marked as being edited. Changing ActiveField clears IsEditing on every listed field and then
 * sets it on the new one. The next and previous commands move that mark along the list, and the
 * shared FieldViewModel objects show it wherever else they are bound.
 */
#region

using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

#endregion

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Cache
{
    public class EditFieldViewModel : ViewModelBase
    {
        private FieldViewModel _activeField;

        /// <summary>
        /// Fields must be filled before ActiveField is assigned, because the setter walks Fields.
        /// ToList makes a separate list that holds the same field objects.
        /// </summary>
        public EditFieldViewModel(IEnumerable<FieldViewModel> fields, FieldViewModel active)
        {
            Fields = fields.ToList();
            ActiveField = active;
        }

        private List<FieldViewModel> Fields { get; set; }

        public FieldViewModel ActiveField
        {
            get { return _activeField; }

            set
            {
                // Set returns false when the value is unchanged, so the flags are rewritten only
                // on a real change.
                if (Set(() => ActiveField, ref _activeField, value))
                {
                    foreach (var field in Fields)
                    {
                        field.IsEditing = false;
                    }

                    if (value != null)
                    {
                        value.IsEditing = true;
                    }
                }
            }
        }

        public static EditFieldViewModel Sample
        {
            get
            {
                return new EditFieldViewModel(new FieldViewModel[] { }, new FieldViewModel(null, null)
                {
                    Name = "AccountNum",
                    Label = "Customer account",
                    Type = "String"
                });
            }
        }

        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Example: with three fields and the second one active, IndexOf gives 1 and
                    // the third field becomes active. The can-execute check then disables the
                    // command.
                    var activeField = Fields.IndexOf(ActiveField) + 1;
                    ActiveField = Fields[activeField];
                }, () =>
                {
                    // Disabled when the active field is last, or when it is not in the list, where
                    // IndexOf returns -1 and the step would land on the first field.
                    return Fields.LastOrDefault() != ActiveField && Fields.Contains(ActiveField);
                });
            }
        }

        public RelayCommand PreviousCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    var activeField = Fields.IndexOf(ActiveField) - 1;
                    ActiveField = Fields[activeField];
                }, () =>
                {
                    // Disabled at the first field, where the step would index -1, or when the
                    // active field is not listed.
                    return Fields.FirstOrDefault() != ActiveField && Fields.Contains(ActiveField);
                });
            }
        }
    }
}
