using System;
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasClientServiceAppShared;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// IQueryPropertiesPreview implementation for saved query
    /// </summary>
    public class UploadTemplatePropertiesPreview : IQueryPropertiesPreview
    {
        private readonly ClientServiceResilientProxy _client;

        public UploadTemplatePropertiesPreview(ClientServiceResilientProxy client)
        {
            _client = client;
        }

        public void PopulateTree(TreeView treeView, Query savedQuery, ClientServiceResilientProxy client)
        {
            // Both journal upload template types use the journal design model. Every other type
            // uses the plain upload model.
            bool isJournal = savedQuery.QueryType == QueryType.JournalUploadTemplate
                             || savedQuery.QueryType == QueryType.ConsolidatedJournalUploadTemplate;

            UploadDesignModelBase uploadDataTreeViewer = isJournal
                                                             ? (UploadDesignModelBase) new JournalUploadDesignModel(_client)
                                                             : new UploadDesignModel(_client);

            // Inits the hierarchy stuff based on saved query
            uploadDataTreeViewer.QueryUpdated(savedQuery, savedQuery.QueryType);
            // QueryUpdated must run before this so that the hierarchy is built from the saved
            // query.
            uploadDataTreeViewer.BuildHierarchy();

            // ItemsSource cannot be set while Items still holds entries, so directly added items
            // are cleared first.
            if (treeView.ItemsSource == null)
                treeView.Items.Clear();
            // Set up the binding for your tree.
            treeView.ItemsSource = uploadDataTreeViewer.DataItems;

            // Retrieve the DataTemplates, Styles and Selectors from the resource dictionary
            ResourceDictionary resLoader = new ResourceDictionary();
            // A new dictionary is loaded from the assembly resource on every call.
            resLoader.Source = new Uri("CyriRen.Atlas40.UserControlsWPF;component/UploadControlResources.xaml", UriKind.Relative);

            // The casts throw if either key is missing from the resource file or holds another
            // type.
            Style uploadTreeViewDesignerStyle = (Style)resLoader["UploadTreeViewDesignerStyle"];
            DataTemplateSelector uploadDataTemplateSelector = (DataTemplateSelector)resLoader["UploadTemplateSelector"];

            // The item templates use SharedSizeGroup, which only aligns columns inside a shared
            // size scope.
            Grid.SetIsSharedSizeScope(treeView, true); // This will enable SharedSizeGroup

            // Hook them up on the designer's tree.
            treeView.ItemTemplateSelector = uploadDataTemplateSelector;
            treeView.ItemContainerStyle = uploadTreeViewDesignerStyle;
        }
    }
}
