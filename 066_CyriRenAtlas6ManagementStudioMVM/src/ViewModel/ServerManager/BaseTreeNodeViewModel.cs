/*
 * Base class for the server-manager tree nodes, holding their selected, expanded and enabled
 * flags, each of which raises a property-change notification only when its value actually changes.
 * Selection also goes out on the messenger under the ChangeAdditionalPropertiesView token, so
 * whatever shows the details panel can react. Subclasses override IsSelected and write the
 * protected _isSelected field directly to send their own panel view model. ExpandToRoot uses the
 * ParentViewModel links to open every ancestor of a node.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace CyriRen.Atlas6.ManagementStudio.MVM.ViewModel.ServerManager
{
    public abstract class BaseTreeNodeViewModel : ViewModelBase
    {

        #region IsSelected

        public const string IsSelectedPropertyName = "IsSelected";
        /// <summary>
        /// Protected so that overriding IsSelected setters can update the state without running
        /// this base setter and its null-content message.
        /// </summary>
        protected bool _isSelected;
        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                    // The base node sends a null content view model on both selection and
                    // deselection, which leaves the details panel with nothing to show.
                    Messenger.Default.Send(new NotificationMessage<ViewModelBase>(this, null, null), Constants.MessageToken.ChangeAdditionalPropertiesView);
                }
            }
        }
        #endregion // IsSelected

        #region IsExpanded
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
                    RaisePropertyChanged(IsExpandedPropertyName);
                }
            }
        }

        #endregion

        #region IsEnabled
        private bool _isEnabled;
        public const string IsEnabledPropertyName = "IsEnabled";
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaisePropertyChanged(IsEnabledPropertyName);
                }
            }
        }
        #endregion // IsEnabled

        public string Name { get; set; }

        public BaseTreeNodeViewModel ParentViewModel { get; set; }

        /// <summary>
        /// Sets IsExpanded on the node and then recurses through ParentViewModel until it reaches a
        /// node with no parent; a null argument does nothing.
        /// </summary>
        internal static void ExpandToRoot(BaseTreeNodeViewModel vm)
        {
            if (vm != null)
            {
                vm.IsExpanded = true;
                if (vm.ParentViewModel != null)
                    ExpandToRoot(vm.ParentViewModel);
            }
        }
    }
}
