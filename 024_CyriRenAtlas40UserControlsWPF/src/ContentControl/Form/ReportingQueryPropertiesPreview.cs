/*
 * Shows a saved reporting query in a WPF tree view: the root node is built by SavedQueryInfoTVI
 * and replaces whatever the tree held before.
 */
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasClientServiceAppShared;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// IQueryPropertiesPreview implementation for saved query
    /// </summary>
    public class ReportingQueryPropertiesPreview : IQueryPropertiesPreview
    {
        public void PopulateTree(TreeView treeView, Query savedQuery, ClientServiceResilientProxy client)
        {
            SavedQueryInfoTVI tvi = SavedQueryInfoTVI.CreateNode_SavedQuery(savedQuery, client);
            tvi.IsExpanded = true; // Always expand the root node
            // Clearing first leaves the new root as the tree's only item.
            treeView.Items.Clear();
            treeView.Items.Add(tvi);
        }
    }
}
