using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ServerServiceLibrary.Resources
{
  /// <summary>
  /// Ties a data platform to the Windows service that serves it: the service's .exe.config in the
  /// instance folder and the name of the WCF service element inside that file.
  /// </summary>
  public class DataPlatformConfig
  {
    public DataPlatform DataPlatform { get; set; }
    public string ConfigFilename { get; set; } = string.Empty;
    public string ServiceName { get; set; } = string.Empty;
  }
}
