/*
 * Main window that shows one tab per server service instance found under the current path,
 * followed by a "New Service" tab for creating a new one. Each tab holds a ucServerService control
 * that is given the instance's config and whether the user is an administrator. The window
 * subscribes to the controls' new and remove events: it installs and saves, or removes, the
 * service, then rebuilds every tab so they match what is on disk.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.ServerServiceResource;

namespace CyriRen.Atlas40.AtlasServerServiceApp
{
  /// <summary>
  /// Interaction logic for frmMain.xaml
  /// </summary>
  public partial class frmMain : Window
  {
    public frmMain()
    {
      InitializeComponent();
      // string.Format replaces any {0} placeholder in the window title with the version number.
      this.Title = string.Format(this.Title, AtlasVersion.VersionNumber());

      ServicesLoad();
    }

    /// <summary>
    ///  Loads the existing services
    /// </summary>
    private void ServicesLoad()
    {
      // Clearing the tabs first lets this method be called again after an install or removal
      // without creating duplicate tabs.
      tabMain.Items.Clear();
      TabItem tabItem = new TabItem();

      bool bIsAdmin = IsAdministrator();
      Controls.ucServerService serverService;

      string CurrentPath = ServerServiceIO.CurrentPath();
      try
      {
        // For each existing config, add a tab item holding a service control to the tab control
        foreach (ServerConfig config in ServerServiceIO.ServerInstances(CurrentPath))
        {
          // A failure building one instance's tab is shown and that instance is skipped. The outer
          // catch handles failures while enumerating the instances.
          try
          {
            tabItem = new TabItem();
            tabItem.Header = config.InstanceName;
            serverService = new Controls.ucServerService(config, bIsAdmin);
            serverService.ServiceRemoveEvent += new Controls.ServiceRemove(ServiceRemoveEvent);
            tabItem.Content = serverService;
            tabMain.Items.Add(tabItem);
          }
          catch (System.InvalidOperationException ex) { MessageBox.Show(string.Format("Error: {0}", ex.Message), this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk); }
        }
      }
      catch (System.Exception ex) { MessageBox.Show(string.Format("Error: {0}", ex.Message), this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk); }

      // Tab Item for new config
      tabItem = new TabItem();
      tabItem.Header = "New Service";
      // The "New Service" tab is added after both catch blocks, so it appears even when loading
      // the existing instances failed.
      serverService = new Controls.ucServerService(new ServerConfig(), bIsAdmin);
      serverService.ServiceNewEvent += new Controls.ServiceNew(ServiceNewEvent);
      tabItem.Content = serverService;
      tabMain.Items.Add(tabItem);
    }

    private bool IsAdministrator()
    {
      // Checks whether the current Windows identity is in the built-in Administrators role. The
      // result is passed to every service control.
      WindowsIdentity identity = WindowsIdentity.GetCurrent();
      WindowsPrincipal principal = new WindowsPrincipal(identity);
      return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Method called by the new Services tab to save the config
    /// </summary>
    /// <param name="serverConfig">ServerConfig object to save</param>
    private void ServiceNewEvent(ServerConfig serverConfig)
    {
      System.Windows.Input.Cursor Holder = Cursor;
      Cursor = System.Windows.Input.Cursors.Wait;
      try
      {
        // The config is saved only when the install returns without throwing. The finally block
        // reloads the tabs and restores the cursor on both success and failure.
        Install.Service(serverConfig);
        ServerServiceIO.ConfigSave(serverConfig);
      }
      catch (System.Exception ex) { MessageBox.Show(string.Format("Error installing service: {0}", ex.Message), this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk); }
      finally
      {
        ServicesLoad();
        Cursor = Holder;
      }
    }

    /// <summary>
    /// Method called by a service tab to remove the service
    /// </summary>
    /// <param name="serviceConfig">ServerConfig object of the service to remove</param>
    private void ServiceRemoveEvent(ServerConfig serviceConfig)
    {
      // Answering anything other than Yes returns before the cursor changes, so nothing needs to
      // be restored.
      if (!MessageBox.Show(string.Format("Are you sure you want to remove service '{0}'?", serviceConfig.InstanceName), this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question).Equals(MessageBoxResult.Yes)) { return; }

      System.Windows.Input.Cursor Holder = Cursor;
      Cursor = System.Windows.Input.Cursors.Wait;
      try { Install.ServiceRemove(serviceConfig); }
      catch (System.Exception ex) { MessageBox.Show(string.Format("Error removing service: {0}", ex.Message), this.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk); }
      finally
      {
        ServicesLoad();
        this.Cursor = Holder;
      }
    }
  }
}
