/*
 * Abstract tree node for entities that requires a name and a label and displays the label's value,
 * or null when no label is set.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources.Model;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    public abstract class EntityBaseViewModel : BaseTreeNodeViewModel
    {
        public abstract string Name { get; set; }

        public abstract Label Label { get; set; }

        public virtual string DisplayedLabel
        {
            get { return Label == null ? null : Label.LabelValue; }
        }

        protected EntityBaseViewModel()
        {
        }
    }
}
