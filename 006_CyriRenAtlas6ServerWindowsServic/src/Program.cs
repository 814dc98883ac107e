namespace CyriRen.Atlas6.ServerWindowsService.OData
{
  using System.ServiceProcess;

  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main()
    {
      // Blocks until the service stops.
      ServiceBase.Run(new OData.ODataService());
    }
  }
}
