/*
 * Holds the editable state of one output field of a cache query: a plain Name, a Label and Type
 * that raise change notifications, and flags for editing and label renaming. EditCommand hands the
 * field to a callback supplied by its owner. BeginRenameCommand sets the renaming flag, and
 * RenameCommand applies a new label.
 */
using System;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Cache
{
    public class FieldViewModel : ViewModelBase
    {
        private string _label;
        private string _type;
        private bool _isEditing;
        private bool _isRenamingLabel;

        public FieldViewModel(IAtlasController atlas, Action<FieldViewModel> editCallback)
        {
            Atlas = atlas;
            EditCallback = editCallback;
        }

        public IAtlasController Atlas { get; set; }

        public Action<FieldViewModel> EditCallback { get; set; }

        public string Name { get; set; }

        public string Label
        {
            get { return _label; }
            set { Set(() => Label, ref _label, value); }
        }

        public string Type
        {
            get { return _type; }
            set { Set(() => Type, ref _type, value); }
        }

        /// <summary>
        /// A new array of the seven type names is built on each read.
        /// </summary>
        public static string[] FieldTypes
        {
            get
            {
                return new[]
                {
                    "String", "Integer", "Int64", "Real", "Date", "DateTime", "Time"
                };
            }
        }

        public RelayCommand EditCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Passes this instance to the owner's callback; the local table inspector uses
                    // it to open the field editor popup.
                    EditCallback(this);
                });
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }

        public RelayCommand<string> RenameCommand
        {
            get
            {
                return new RelayCommand<string>(label =>
                {
                    // A null or empty label reverts to the field name. For example, renaming
                    // AccountNum to an empty string sets Label to AccountNum.
                    if (String.IsNullOrEmpty(label))
                    {
                        label = this.Name;
                    }

                    this.Label = label;
                });
            }
        }

        public bool IsRenamingLabel
        {
            get { return _isRenamingLabel; }
            set { this.Set(() => IsRenamingLabel, ref _isRenamingLabel, value); }
        }

        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsRenamingLabel = true;
                });
            }
        }
    }
}
