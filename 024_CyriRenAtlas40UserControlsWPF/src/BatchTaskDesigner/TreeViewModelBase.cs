using System.ComponentModel;

namespace BatchTaskDesigner
{
    /// <summary>
    /// Unlike NodeViewModel, IsSelected and IsExpanded notify only when their values actually
    /// change.
    /// </summary>
    public class TreeViewModelBase : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isExpanded;
        private bool _isVisible = true;
        private bool _defaultIsExpanded = true;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }
        /// <summary>
        /// IsVisible notifies on every set, even when the value is unchanged.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string prop)
        {
            // The null check covers the case where no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        /// <summary>
        /// Changing this value raises no PropertyChanged, so bound views do not see the update.
        /// </summary>
        public bool DefaultIsExpanded
        {
            get
            {
                return _defaultIsExpanded;
            }
            set
            {
                _defaultIsExpanded = value;
            }
        }
    }
}
