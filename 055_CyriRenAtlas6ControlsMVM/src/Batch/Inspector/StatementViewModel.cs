/*
 * Base class for each step shown in the batch inspector. Each step exposes its underlying
 * Statement and a Title. Its commands delegate removal, property editing and duplication to
 * ParentHost, which must be set before they run.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public abstract class StatementViewModel : ViewModelBase
    {
        public BatchInspectorViewModel ParentHost { get; set; }

        public RelayCommand RemoveCommand => new RelayCommand(() => ParentHost.RemoveStatement(this));

        public RelayCommand ShowPropertiesCommand => new RelayCommand(() => ParentHost.EditStep(this));

        public bool CanEdit { get; set; }

        /// <summary>
        /// By default editing is never available; subclasses override this to enable it.
        /// </summary>
        public virtual RelayCommand EditCommand => new RelayCommand(() => { }, () => false);

        public virtual RelayCommand DuplicateCommand => new RelayCommand(() => ParentHost.OnDuplicateStatement(this));

        public abstract Statement Statement { get; }

        public abstract string Title { get; }

        public virtual string EditToolTip { get { return string.Empty; } }
    }
}
