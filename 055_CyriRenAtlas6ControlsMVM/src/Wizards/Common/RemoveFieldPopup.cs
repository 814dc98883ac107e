/*
 * Backs a confirmation popup for removing an output field: it carries the field and a usedBy text
 * for display and turns the caller's Remove and Cancel delegates into commands.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Common
{
    public class RemoveFieldPopup : ViewModelBase
    {
        public IOutputField Field { get; set; }
        public string UsedBy { get; set; }
        public Action Remove { get; set; }
        public Action Cancel { get; set; }
        public RemoveFieldPopup(IOutputField field, string usedBy, Action remove, Action cancel)
        {
            Field = field;
            UsedBy = usedBy;
            Remove = remove;
            Cancel = cancel;
        }
        public RelayCommand CancelCommand
        {
            get
            {
                // A new command is built on every read and invokes whichever Cancel delegate is
                // set at the moment it runs.
                return new RelayCommand(() =>
                {
                    Cancel();
                });
            }
        }
        public RelayCommand RemoveCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Remove();
                });
            }
        }
    }
}
