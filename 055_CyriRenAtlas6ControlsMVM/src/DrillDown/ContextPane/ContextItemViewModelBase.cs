/*
 * Base view model for context pane items. Subclasses supply Run, which works against the Atlas
 * controller, and the base holds the error message, rename-mode flag and title that views bind to.
 * Setters go through MvvmLight's Set, which raises PropertyChanged only when the value actually
 * changes.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown;
using CyriRen.Atlas6.Controls.MVM.Projects;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.ContextPane
{
    public abstract class ContextItemViewModelBase : ViewModelBase
    {
        private string _errorMessage;
        private bool _isInRenameMode;

        public abstract void Run(IAtlasController atlas);

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { Set(() => ErrorMessage, ref _errorMessage, value); }
        }

        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set { Set(() => IsInRenameMode, ref _isInRenameMode, value); }
        }

        /// <summary>
        /// Each read of this property builds a new command, and running that command sets
        /// IsInRenameMode to true.
        /// </summary>
        public RelayCommand RenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    IsInRenameMode = true;
                });
            }
        }

        public virtual string Title { get; set; }
    }
}
