/*
 * Wraps one report group as a list node. It exposes the group's column as the editable field,
 * tracks whether the node is being edited, and turns the owner's edit, ungroup and move delegates
 * into commands bound to this node. The owner assigns UngroupAction, MoveUp and MoveDown after
 * construction. While one of them is null, its command reports that it cannot execute.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public class ReportGroupNode : ViewModelBase, IEditOutputField
    {
        private bool _isEditing;

        public ReportGroupNode(NewReportGroup group, IReportGroupNodeCallback callback)
        {
            Group = group;
            Callback = callback;
        }

        public NewReportGroup Group { get; set; }
        public IReportGroupNodeCallback Callback { get; set; }


        /// <summary>
        /// A new command is made on every read, and it calls the callback without a null check.
        /// </summary>
        public RelayCommand EditPropertiesCommand
        {
            get { return new RelayCommand(() => Callback.OnEditGroup(this)); }
        }
        /// <summary>
        /// Set raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                Set(() => IsEditing, ref _isEditing, value);
            }
        }

        public IOutputField Field => Group.Column;
        /// <summary>
        /// The can-execute check keeps the command disabled until the owner supplies an ungroup
        /// delegate.
        /// </summary>
        public RelayCommand UngroupCommand
        {
            get
            {
                return new RelayCommand(() => UngroupAction(this), () => UngroupAction != null);
            }
        }

        public Action<ReportGroupNode> UngroupAction { get; set; }

        /// <summary>
        /// The delegate and its predicate both receive this node, so the owner can look up the
        /// node's position in the report.
        /// </summary>
        public RelayCommand MoveUpCommand
        {
            get
            {
                return new RelayCommand
                (
                    () => MoveUp.Execute(this),
                    () => MoveUp != null && MoveUp.CanExecute(this)
                );
            }
        }

        public RelayCommand MoveDownCommand
        {
            get
            {
                return new RelayCommand
                (
                    () => MoveDown.Execute(this),
                    () => MoveDown != null && MoveDown.CanExecute(this)
                );
            }
        }

        public CommandAction<ReportGroupNode> MoveUp { get; set; }

        public CommandAction<ReportGroupNode> MoveDown { get; set; }

        /// <summary>
        /// Shows the column label followed by the edit state, for example "Amount (True)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Group.Column.DisplayLabel, this.IsEditing);
        }
    }
}
