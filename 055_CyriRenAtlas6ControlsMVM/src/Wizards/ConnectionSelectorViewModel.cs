/*
 * Builds the view model for choosing a data connection in a wizard. The constructor wraps each
 * ServiceViewModel from getServices in a ConnectionViewModel. When caching is supported and the
 * controller reports caches, it also adds one cache entry to OtherDataSources. Each
 * ConnectionViewModel keeps a back-reference to the selector, so its SelectCommand and the
 * selector's NextCommand both end in OnSelectConnection. That method sends a service entry to the
 * connection callback and the cache entry to the cache callback, while SelectedConnection moves
 * the IsSelected flag from the previous entry to the new one. Node is a separate labelled tree
 * node whose children are set at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Wizards
{
    public class Node : ViewModelBase
    {
        /// <summary>
        /// Copies the given children into Items once; later changes go through the Items
        /// collection.
        /// </summary>
        public Node(string label, IEnumerable<Node> nodes)
        {
            Label = label;
            _items.AddRange(nodes);
        }

        /// <summary>
        /// Forwards the params array to the enumerable overload, so a call with only a label gives
        /// a node with no children.
        /// </summary>
        public Node(string label, params Node[] nodes)
            : this(label, nodes.AsEnumerable())
        {
        }

        public string Label { get; set; }

        readonly ObservableCollection<Node> _items = new ObservableCollection<Node>();

        public ObservableCollection<Node> Items
        {
            get { return _items; }
        }
    }

    public class ConnectionSelectorViewModel : ViewModelBase
    {
        public ConnectionSelectorViewModel(IAtlasController atlas, Action<ServiceViewModel> selectConnection, Action<ServiceViewModel> selectCacheCallback, Func<List<ServiceViewModel>> getServices, bool isCacheSupported, string connectionName)
        {
            SelectConnectionCallback = selectConnection;
            Atlas = atlas;
            SelectCacheCallback = selectCacheCallback;
            IsCacheSupported = isCacheSupported;
            OtherDataSources = new List<ConnectionViewModel>();

            // Atlas is only touched when caching is supported and a controller is given, so a null
            // controller skips the cache entry.
            if (isCacheSupported && atlas != null && atlas.GetAvailableCaches().Any())
            {
                OtherDataSources.Add(ConnectionViewModel.CreateCache(this));
            }

            // Computed once here; the auto setter raises no change notice, so entries added to
            // OtherDataSources later leave it as it is.
            OtherDataSourceVisibility = OtherDataSources.Any() ? Visibility.Visible : Visibility.Collapsed;

            if (getServices != null)
            {
                var services = getServices().Select(s => new ConnectionViewModel(this,s)).ToList();
                Services = services.ToList();
            }
            else
            {
                Services = new List<ConnectionViewModel>();
            }

            // A preselection is made only when a name is given. An unmatched name falls back to
            // the first service, and an empty Services list leaves SelectedConnection null.
            if (!string.IsNullOrEmpty(connectionName))
            {
                SelectedConnection =
                Services.FirstOrDefault(service => service.Service.EqualsConnection(connectionName)) ??
                Services.FirstOrDefault();
            }
        }

        public Action<ServiceViewModel> SelectConnectionCallback { get; private set; }

        public Visibility OtherDataSourceVisibility { get; set; }

        public IAtlasController Atlas { get; set; }

        public Action<ServiceViewModel> SelectCacheCallback { get; set; }

        public bool IsCacheSupported { get; set; }

        public List<ConnectionViewModel> Services { get; set; }

        public List<ConnectionViewModel> OtherDataSources { get; set; }

        /// <summary>
        /// A fresh command is built on each read; it can run only while something is selected and
        /// passes the current selection to OnSelectConnection.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(()=>OnSelectConnection(SelectedConnection),()=>SelectedConnection!=null);
            }
        }

        public static ConnectionSelectorViewModel Sample
        {
            get
            {

                try
                {
                    // Design-time instance: with a null controller and null callbacks no cache
                    // entry is added and Services starts empty. Services is then replaced by one
                    // entry per DataPlatform value whose sample is not null. Any failure is
                    // rethrown as a new Exception carrying the full text of the original.
                    var vm = new ConnectionSelectorViewModel(null, null, null, null, true, "Ax2012");
                    var services = Enum.GetValues(typeof (DataPlatform)).OfType<DataPlatform>()
                        .Select(plat => ServiceViewModel.CreateSample(plat, plat.ToString())).Where(s=>s!=null)
                        .Select(s=>new ConnectionViewModel(vm,s));

                    var connections = services.ToList();

                    vm.Services = connections;

                    return vm;
                }
				catch(Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
                
            }
        }

        ConnectionViewModel _selectedConnection;

        public ConnectionViewModel SelectedConnection
        {
            get { return _selectedConnection; }
            // Clears the flag on the old entry, stores the new one, then sets the flag on it;
            // reassigning the same entry clears and re-sets its flag, leaving it true.
            set
            {
                if (_selectedConnection != null)
                {
                    _selectedConnection.IsSelected = false;
                }
                Set(() => SelectedConnection, ref _selectedConnection, value);
                if (_selectedConnection != null)
                {
                    _selectedConnection.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Entry point for both commands; an exception from a callback is shown through Atlas.View
        /// instead of propagating.
        /// </summary>
        public void OnSelectConnection(ConnectionViewModel connection)
        {
            try
            {
                SelectConnection(connection);
            }
            catch(Exception ex)
            {
                Atlas.View.ShowErrorMessage("Failed to select connection", ex);
            }
        }

        /// <summary>
        /// The cache entry has no Service of its own, so the cache callback receives the first
        /// service's ServiceViewModel. First throws when Services is empty, and that exception
        /// lands in OnSelectConnection's handler.
        /// </summary>
        void SelectConnection(ConnectionViewModel connection)
        {
            if (connection.IsService)
            {
                SelectConnectionCallback(connection.Service);
            }
            else
            {
                SelectCacheCallback(Services.First().Service);
            }
        }
    }

    public class ConnectionViewModel : ViewModelBase
    {
        public ConnectionViewModel(ConnectionSelectorViewModel callback, ServiceViewModel service)
        {
            Callback = callback;
            Service = service;
            IsService = true;
        }

        public ServiceViewModel Service { get; set; }

        public bool IsService{ get; set; }

        bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }

        ConnectionSelectorViewModel Callback { get; set; }

        public RelayCommand SelectCommand
        {
            get { return new RelayCommand(()=>Callback.OnSelectConnection(this)); }
        }

        /// <summary>
        /// Builds the cache entry with IsService false and a null Service, which SelectConnection
        /// uses to take the cache branch.
        /// </summary>
        public static ConnectionViewModel CreateCache(ConnectionSelectorViewModel callback)
        {
            return new ConnectionViewModel(callback, null){IsService = false};
        }
    }
}
