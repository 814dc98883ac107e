/*
 * Keeps an ordered list of AtlasServerConfig entries, can serialize the whole collection to an
 * XmlDocument, and can reorder the list so the active entry comes first. The three reordering
 * methods share one step: the chosen entry is saved, every entry before it moves down one slot,
 * the saved entry goes into index 0, and every entry after it is marked Regular. They differ in
 * how they choose the entry and in whether they check or set its status first.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using CyriRen.Atlas40.AtlasCommon.Client;

namespace CyriRen.Atlas40.AtlasServerServiceApp
{
  [SerializableAttribute()]
  public class AtlasServerConfigurations
  {
    #region Member Variables
    private SerializableList<AtlasServerConfig> _AtlasServerConfigs;
    #endregion

    #region Properties
    public SerializableList<AtlasServerConfig> AtlasServerConfigs
    {
      get { return _AtlasServerConfigs; }
      set { _AtlasServerConfigs = value; }
    }
    #endregion

    public AtlasServerConfigurations()
    {
      // Starts with an empty list so callers and the serializer never see a null list.
      AtlasServerConfigs = new SerializableList<AtlasServerConfig>();
    }

    /// <summary>
    /// The object is first serialized into an in-memory string and then parsed again with LoadXml,
    /// which turns the output into a DOM the caller can edit. The writers are closed in the finally
    /// block, so they are released even if serialization throws.
    /// </summary>
    public XmlDocument Serialize()
    {
      XmlDocument xmlDocument = null;
      XmlSerializer xmlSerializer = null;
      StringWriter stringWriter = null;
      XmlWriter xmlWriter = null;

      try
      {
        xmlDocument = new XmlDocument();
        xmlSerializer = new XmlSerializer(typeof(AtlasServerConfigurations));
        stringWriter = new StringWriter();
        xmlWriter = new XmlTextWriter(stringWriter);
        xmlSerializer.Serialize(xmlWriter, this);
        xmlDocument.LoadXml(stringWriter.ToString());
      }
      finally
      {
        if (stringWriter != null)
          stringWriter.Close();
        if (xmlWriter != null)
          xmlWriter.Close();
      }
      return xmlDocument;
    }

    /// <summary>
    /// This sorts the server configurations. Active configuration goes to top of the list, all others go after 
    /// in sequential order
    /// </summary>
    public void SortByActive()
    {
      // activeIndex counts positions and Index records a match, so when more than one entry is
      // Active the last one wins. If no entry is Active, Index stays 0 and nothing moves.
      int activeIndex = 0, Index = 0;

      // Find the index of the active Server Configuration
      foreach (AtlasServerConfig serverConfig in AtlasServerConfigs)
      {
        if (serverConfig.ConfigStatus == ConfigurationStatus.Active)
        {
          Index = activeIndex;
        }
        activeIndex++;
      }

      // Move the active configuration to index 0, and shift the others up
      if (Index != 0)
      {
        AtlasServerConfig serverConfig = AtlasServerConfigs[Index];
        // Example with [A, B, C*], where C is active: Index is 2, the shift gives [A, A, B], slot
        // 0 becomes C, giving [C, A, B], and then A and B are set to Regular.
        for (int i = Index; i > 0; i--)
        {
          AtlasServerConfigs[i] = AtlasServerConfigs[i - 1];
        }

        AtlasServerConfigs[0] = serverConfig;
        for (int Count = 1; Count < AtlasServerConfigs.Count; Count++)
        {
          AtlasServerConfigs[Count].ConfigStatus = ConfigurationStatus.Regular;
        }
      }
    }

    public bool SortByActiveIndex(int ActiveIndex)
    {
      bool Result = false;

      // Nothing moves and false is returned unless the entry at ActiveIndex is already Active. If
      // it is at index 0, the result is true but the statuses of the other entries are left as
      // they are.
      if (AtlasServerConfigs[ActiveIndex].ConfigStatus == ConfigurationStatus.Active)
      {
        if (ActiveIndex != 0)
        {
          AtlasServerConfig serverConfig = AtlasServerConfigs[ActiveIndex];
          for (int i = ActiveIndex; i > 0; i--)
          {
            AtlasServerConfigs[i] = AtlasServerConfigs[i - 1];
          }

          AtlasServerConfigs[0] = serverConfig;
          for (int Count = 1; Count < AtlasServerConfigs.Count; Count++)
          {
            AtlasServerConfigs[Count].ConfigStatus = ConfigurationStatus.Regular;
          }
        }
        Result = true;
      }
      return Result;
    }


    /// <summary>
    /// Unlike SortByActiveIndex, this marks the entry Active without checking its current status.
    /// As in the other methods, the other entries are reset to Regular only when the entry has to
    /// move.
    /// </summary>
    public void SetActiveIndex(int ActiveIndex)
    {
      AtlasServerConfigs[ActiveIndex].ConfigStatus = ConfigurationStatus.Active;
      if (ActiveIndex != 0)
      {
        AtlasServerConfig serverConfig = AtlasServerConfigs[ActiveIndex];
        for (int i = ActiveIndex; i > 0; i--)
        {
          AtlasServerConfigs[i] = AtlasServerConfigs[i - 1];
        }

        AtlasServerConfigs[0] = serverConfig;
        for (int Count = 1; Count < AtlasServerConfigs.Count; Count++)
        {
          AtlasServerConfigs[Count].ConfigStatus = ConfigurationStatus.Regular;
        }
      }
    }
  }
}
