using System.Collections.Generic;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// What the save dialog saves (a query or a batch task): its title, description and file,
    /// the saved items it lists, and the save itself.
    /// </summary>
    public interface ISavedQueryControlModel
    {
        string QueryTitle { get; set; }

        string QueryDescription { get; set; }

        string SavedFileName { get; set; }

        string Extension { get; }

        bool IsShared { get; }

        AtlasSavedQuery GetSavedQueryInfo(string file, bool isShared);

        Dictionary<bool, List<AtlasSavedQuery>> GetSavedQueryList(ClientServiceResilientProxy client);

        bool SaveQuery(string savedFileName, bool isShared, CyriRen.Atlas40.AtlasCommon.Client.DataConnection connection);
    }

    /// <summary>
    /// Fills a tree with the details of a saved query for the properties dialog.
    /// </summary>
    public interface IQueryPropertiesPreview
    {
        void PopulateTree(TreeView treeView, Query savedQuery, ClientServiceResilientProxy client);
    }
}
