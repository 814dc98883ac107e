/*
 * Holds the selection and expansion state shared by project explorer tree nodes and raises change
 * notifications for binding. A change to IsSelected also sends the node itself on the
 * PropertiesExplorerOpen token, while SetUnboundSelectedProperty changes the flag without any
 * notification or message.
 */
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CyriRen.Atlas6.ServerServiceLibrary.DB.Resources;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer
{
    public abstract class BaseTreeNodeViewModel : ViewModelBase
    {
        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;

        /// <summary>
        /// Sets only the backing field, so a bound view keeps showing the old value until it reads
        /// IsSelected again, and no message is sent.
        /// </summary>
        public void SetUnboundSelectedProperty(bool isSelected)
        {
            _isSelected = isSelected;
        }

        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The equality guard stops a repeated assignment of the same value from sending
                // the message again.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    base.RaisePropertyChanged(IsSelectedPropertyName);

                    Messenger.Default.Send(this, Constants.MessageToken.PropertiesExplorerOpen);
                }
            }
        }

        public const string IsExpandedPropertyName = "IsExpanded";
        private bool _isExpanded;

        public virtual bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    base.RaisePropertyChanged(IsExpandedPropertyName);
                }
            }
        }

        protected BaseTreeNodeViewModel()
        {
        }
    }
}
