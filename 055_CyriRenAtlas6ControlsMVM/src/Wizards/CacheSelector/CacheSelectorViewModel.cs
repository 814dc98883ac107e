/*
 * Builds the cache selection step of a wizard. Initialize asks the controller for the available
 * caches, checks each one against the first service, and splits them into usable and unusable
 * nodes. Nodes report selection changes back through OnSelectionChanged, which keeps SelectedCache
 * current, and NextCommand hands the chosen cache to the ICacheSelectorCallback. Sample supplies
 * design-time data built without a controller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Client;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.CacheSelector
{
    /// <summary>
    /// Receives the cache that the user confirms with NextCommand.
    /// </summary>
    public interface ICacheSelectorCallback
    {
        void OnSelectCache(CacheDefinition cache);
    }
    public class CacheSelectorViewModel : ViewModelBase
    {
        public IAtlasController Atlas { get; set; }
        public ICacheSelectorCallback Callback { get; set; }
        public CacheSelectorViewModel(IAtlasController atlas, ICacheSelectorCallback callback)
        {
            Atlas = atlas;
            Callback = callback;
        }
        /// <summary>
        /// Does nothing when there is no controller, no caches or no service, and in those cases
        /// both lists keep their previous content. Otherwise each cache is tested only against the
        /// first entry of Atlas.Services.
        /// </summary>
        public void Initialize()
        {
            if (Atlas != null)
            {
                List<CacheDefinition> caches = Atlas.GetAvailableCaches();
                if (caches != null && caches.Any())
                {
                    List<CacheNode> valid = new List<CacheNode>();
                    List<CacheNode> invalid = new List<CacheNode>();
                    var server = Atlas.Services.FirstOrDefault();
                    if (server != null)
                    {
                        foreach (CacheDefinition cache in caches)
                        {
                            // A cache is usable only when its entity is found on that service. A
                            // missing entity or any exception marks it unusable and keeps a
                            // message for Error.
                            bool isReady;
                            string error=String.Empty;
                            try
                            {
                                if (Atlas.EntityByName(server.Name,cache.CacheName) == null)
                                {
                                    error = String.Format("Cache entity '{0}' not found", cache.CacheName);
                                    isReady = false;
                                }
                                else
                                {
                                    isReady = true;
                                }

                            }
                            catch(Exception exception)
                            {
                                error = exception.Message;
                                isReady = false;
                            }
                            // Unusable nodes are still built, disabled, so they can be listed
                            // together with their reason.
                            CacheNode node = new CacheNode(cache,this) { IsEnabled = isReady, Error = error };
                            if (isReady)
                            {
                                valid.Add(node);
                            }
                            else
                            {
                                invalid.Add(node);
                            }
                        }
                        // The lists are cleared only after every cache has been checked, then
                        // refilled sorted by CacheName, so caches named B and A appear as A, B.
                        Caches.Clear();
                        InvalidCaches.Clear();
                        Caches.AddRange(valid.OrderBy(node=>node.Cache.CacheName));
                        InvalidCaches.AddRange(invalid.OrderBy(node => node.Cache.CacheName));
                    }
                    
                }
            }
        }

        /// <summary>
        /// Computed on each read: Visible when at least one cache failed the check, otherwise
        /// Collapsed.
        /// </summary>
        public Visibility InvalidCachesVisibility
        {
            get
            {
                if (InvalidCaches.Any())
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        private readonly ObservableCollection<CacheNode> _caches = new ObservableCollection<CacheNode>();
        private readonly ObservableCollection<CacheNode> _invalidCaches = new ObservableCollection<CacheNode>();

        public ObservableCollection<CacheNode> Caches
        {
            get { return _caches; }
        }

        public ObservableCollection<CacheNode> InvalidCaches
        {
            get { return _invalidCaches; }
        }

        public static CacheSelectorViewModel Sample
        {
            get
            {
                // Initialize returns at once with a null controller, so the sample holds only the
                // three hand-made nodes.
                var model = new CacheSelectorViewModel(null, null);
                model.Initialize();
                model.Caches.Add(new CacheNode(new CacheDefinition(null, "Cache1", null, null), null));
                model.Caches.Add(new CacheNode(new CacheDefinition(null, "Cache2", null, null), null));
                model.Caches.Add(new CacheNode(new CacheDefinition(null, "Cache3", null, null), null));
                return model;
            }
        }

        public RelayCommand NextCommand
        {
            get
            {
                // Can execute only while a node is selected, and executing passes that node's
                // CacheDefinition to the callback.
                return new RelayCommand(() => Callback.OnSelectCache(SelectedCache.Cache)
                    , () => SelectedCache != null);
            }
        }

        private CacheNode _selectedCache;
        public CacheNode SelectedCache
        {
            get { return _selectedCache;}
            set { Set(()=>SelectedCache, ref _selectedCache,value);}
        }


        /// <summary>
        /// Called by a node after its IsSelected changed. Selecting a node makes it current, and
        /// any node becoming unselected clears SelectedCache, whichever node was current.
        /// </summary>
        public void OnSelectionChanged(CacheNode cacheNode)
        {
            if (cacheNode.IsSelected)
            {
                SelectedCache = cacheNode;
            }
            else
            {
                SelectedCache = null;
            }
        }
    }
}
