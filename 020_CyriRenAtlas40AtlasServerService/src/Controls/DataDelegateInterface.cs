/*
 * Declares delegate types for a routed click and for passing one ServerConfig when a service is
 * added or removed.
 */
namespace CyriRen.Atlas40.AtlasServerServiceApp.Controls {
    using System.Windows;
    using CyriRen.Atlas40.AtlasServerServiceApp;

    public delegate void AtlasServerServiceAppControlsClick(object sender, RoutedEventArgs e);

    public delegate void ServiceNew(Atlas40.ServerServiceResource.ServerConfig serverConfig);

    public delegate void ServiceRemove(Atlas40.ServerServiceResource.ServerConfig serverConfig);
}
