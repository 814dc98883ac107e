/*
 * Base view model for one batch statement row. It wraps the model Statement, holds a status view
 * model built from that statement's status, and keeps child rows in Statements. Subclasses supply
 * only Label and Info.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using System.Collections.ObjectModel;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public abstract class StatementViewModel : ViewModelBase
    {
        private bool _isStatusExpanded;

        private ObservableCollection<StatementViewModel> _statements;

        private BatchStatusViewModel _status;

        public int Depth
        {
            get; set;
        }

        public bool IsStatusExpanded
        {
            get { return _isStatusExpanded; }
            set { Set(() => IsStatusExpanded, ref _isStatusExpanded, value); }
        }

        public BatchRuntimeViewModel Runtime
        {
            get; set;
        }

        public Statement Statement
        {
            get; private set;
        }

        public ObservableCollection<StatementViewModel> Statements
        {
            // Created on first read, so this property never returns null.
            get { return _statements ?? (_statements = new ObservableCollection<StatementViewModel>()); }
        }

        public BatchStatusViewModel Status
        {
            get { return _status; }
            set { Set(() => Status, ref _status, value); }
        }

        public abstract string Label
        {
            get;
        }

        public abstract string Info
        {
            get;
        }

        protected StatementViewModel(Statement statement)
        {
            Statement = statement;
            // The status view model is a snapshot of the statement's status at this moment.
            // UpdateStatus replaces it with a fresh one.
            Status = new BatchStatusViewModel(statement.Status);
        }

        /// <summary>
        /// Rebuilds this row's status from the model, then recurses into every child, so one call
        /// on a root row refreshes the whole tree.
        /// </summary>
        public void UpdateStatus()
        {
            Status = new BatchStatusViewModel(Statement.Status);
            foreach (var child in Statements)
            {
                child.UpdateStatus();
            }
        }

        public RelayCommand ShowMoreStatusCommand
        {
            get
            {
                // Runtime must be set before this command runs, because the constructor leaves it
                // null.
                return new RelayCommand(() =>
                {
                    this.Runtime.ShowMoreStatus(this);
                });
            }
        }
    }
}
