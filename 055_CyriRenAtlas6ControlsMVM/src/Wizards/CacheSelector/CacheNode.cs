/*
 * Wraps one CacheDefinition as a selectable list item for the cache selector. A node starts
 * enabled, and the owner disables it and stores the reason in Error when the cache cannot be used.
 * Each change of IsSelected is reported back to the owning CacheSelectorViewModel.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Client;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.CacheSelector
{
    /// <summary>
    /// Cache possible nodes
    /// </summary>
    public class CacheNode : ViewModelBase
    {
        public CacheDefinition Cache { get; set; }
        public CacheSelectorViewModel Callback { get; set; }

        public CacheNode(CacheDefinition cache, CacheSelectorViewModel callback)
        {
            Cache = cache;
            Callback = callback;
        }

        private bool _IsEnabled = true;
        /// <summary>
        /// Determines if selected item can be selected
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { Set(()=> IsEnabled, ref _IsEnabled, value);}
        }
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Set returns true only when the value actually changes, so the owner hears only
                // real transitions and not repeated assignments of the same value.
                if(Set(() => IsSelected, ref _isSelected, value))
                {
                    Callback.OnSelectionChanged(this);
                }
            }
        }
        public string Error { get; set; }
    }
}
