/*
 * Abstract base for project tree nodes that tracks selection and expansion and raises
 * PropertyChanged only when a value actually changes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas.DBDesigner.MVM.ViewModel
{
    public abstract class BaseTreeNodeViewModel : ViewModelBase
    {
        public const string IsSelectedPropertyName = "IsSelected";
        public const string IsExpandedPropertyName = "IsExpanded";
        private bool _isSelected;
        private bool _isExpanded;

        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                    // Every change of selection, whether selecting or deselecting, also sends
                    // ClearPropertiesPane; setting the same value sends nothing.
                    Messenger.Default.Send(string.Empty, Constants.MessageToken.ClearPropertiesPane);
                }
            }
        }

        public virtual bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Expansion changes send no message, unlike selection.
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged(IsExpandedPropertyName);
                }
            }
        }
    }
}
