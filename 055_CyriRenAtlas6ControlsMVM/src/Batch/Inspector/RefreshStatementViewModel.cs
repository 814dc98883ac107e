/*
 * Exposes a refresh step for the batch list and keeps its control name only in the underlying
 * RefreshStatement, not in a field of its own.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class RefreshStatementViewModel : StatementViewModel
    {
        private readonly RefreshStatement _statement;

        public string ControlName
        {
            get { return _statement.ControlName; }
            set
            {
                _statement.ControlName = value;
                // An empty property name signals that every property changed, so bindings to Title
                // also update.
                RaisePropertyChanged(string.Empty);
            }
        }

        public RefreshStatementViewModel()
        {
            _statement = new RefreshStatement();
        }

        public override Statement Statement
        {
            get { return _statement; }
        }

        public override string Title => string.IsNullOrEmpty(ControlName) ? AtlasLabel.Instance.RefreshAll : $"{AtlasLabel.Instance.Refresh} ({ControlName})";

        /// <summary>
        /// If the pick returns null, the null-coalescing fallback keeps the current name.
        /// </summary>
        public RelayCommand PickRangeCommand => new RelayCommand(() => ControlName = ParentHost.PickRange("Select range to refresh") ?? ControlName);

        public RelayCommand RefreshAllCommand => new RelayCommand(() => ControlName = string.Empty);
    }
}
