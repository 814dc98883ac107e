/*
 * Holds the settings for one server entry: title, AX server name and port, service port, logging
 * switch, log and label paths, and whether the entry is the active one. The class is a plain
 * property bag with no logic of its own, and AtlasServerConfigurations stores a list of these and
 * serializes that list to XML.
 */
using System.Xml.Serialization;

namespace CyriRen.Atlas40.AtlasServerServiceApp
{
  public class AtlasServerConfig
  {
    #region Member Variables
    private string _Title;
    private string _AXServerName;
    private string _AXPortNumber;
    private string _ServicePortNumber;
    private bool _LoggingEnabled;
    private string _LogPath;
    private string _LabelPath;
    /// <summary>
    /// Read and rewritten by the sort methods in AtlasServerConfigurations, which move the Active
    /// entry to index 0 and set the others to Regular.
    /// </summary>
    private ConfigurationStatus _ConfigStatus;
    #endregion

    #region Properties
    public string Title
    {
      get { return _Title; }
      set { _Title = value; }
    }
    public string AXServerName
    {
      get { return _AXServerName; }
      set { _AXServerName = value; }
    }
    public string AXPortNumber
    {
      get { return _AXPortNumber; }
      set { _AXPortNumber = value; }
    }
    public string ServicePortNumber
    {
      get { return _ServicePortNumber; }
      set { _ServicePortNumber = value; }
    }
    public bool LoggingEnabled
    {
      get { return _LoggingEnabled; }
      set { _LoggingEnabled = value; }
    }
    public string LogPath
    {
      get { return _LogPath; }
      set { _LogPath = value; }
    }
    public string LabelPath
    {
      get { return _LabelPath; }
      set { _LabelPath = value; }
    }
    public ConfigurationStatus ConfigStatus
    {
      get { return _ConfigStatus; }
      set { _ConfigStatus = value; }
    }
    #endregion

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create instances while
    /// deserializing, so this stays even though it is empty.
    /// </summary>
    public AtlasServerConfig()
    {
    }
  }
}
