/*
 * Wraps one calculated field as a selectable, renamable item and forwards remove and edit requests
 * to the callback it was built with. Renaming takes two steps: ToggleRenameCommand only sets
 * IsRenamingLabel, and RenameCommand then applies the label through NewQueryHelper, using the
 * stored connection name and the callback's Atlas both to look up labels and to report errors.
 */
using System;
using System.Linq.Expressions;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Contracts;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public class CalculationNode : ViewModelBase
    {
        bool _isSelected;
        bool _isRenamingLabel;

        public ICalculationNodeCallback Callback { get; set; }
        public CalculatedField Info { get; set; }

        public CalculationNode(ICalculationNodeCallback callback, CalculatedField info, string labelConnectionName)
        {
            Callback = callback;
            Info = info;
            LabelConnectionName = labelConnectionName;
        }

        string LabelConnectionName { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }

        public RelayCommand RemoveCommand
        {
            // Each read of a command property builds a new RelayCommand, and the command passes
            // this node itself so the callback knows which field to act on.
            get { return new RelayCommand(() => { Callback.RemoveField(this); }); }
        }

        public RelayCommand EditPropertiesCommand
        {
            get { return new RelayCommand(() => { Callback.OnEditCalculatedField(this); }); }
        }

        public RelayCommand ToggleRenameCommand
        {
            get { return new RelayCommand(() => { IsRenamingLabel = true; }); }
        }

        public bool IsRenamingLabel
        {
            get { return _isRenamingLabel; }
            set { Set(() => IsRenamingLabel, ref _isRenamingLabel, value); }
        }

        public RelayCommand<string> RenameCommand
        {
            get
            {
                // A null Info makes the rename do nothing, and any exception from setting the
                // label is caught and shown through Callback.Atlas instead of being rethrown.
                return new RelayCommand<string>((customLabel) =>
                {
                    try
                    {
                        CalculatedField field = Info;

                        if (field != null)
                        {
                            NewQueryHelper.SetCustomLabel(field, customLabel, LabelConnectionName, Callback.Atlas.GetColumnLabel);
                        }
                    }
                    catch (Exception ex)
                    {
                        Callback.Atlas.ShowErrorMessage("Failed to rename column's label", ex);
                    }
                }, (customLabel) =>
                {
                    // The command reports that it cannot execute for a null or empty label, so
                    // bound controls stay disabled until some text is entered.
                    return !string.IsNullOrEmpty(customLabel);
                });
            }
        }
    }
}
