/*
 * View model for the import step that checks and remaps the data source connections used by a
 * snippet's queries. When both an atlas and a snippet are given, construction starts connection
 * verification over the snippet's queries without forcing a dialog. Next stays disabled until the
 * verifier reports that connections can be replaced. It then applies the replacements and passes
 * the snippet to the callback. With a null atlas both verification and help are skipped, which
 * lets Sample build an instance with all arguments null.
 */
using GalaSoft.MvvmLight.Command;

using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class MapSnippetDataSourcesViewModel : ViewModelNodeBase, IHelpSource
    {
        public MapSnippetDataSourcesViewModel(IAtlasController atlas, IMapSnippetDataSourcesCallback callback, SnippetNode snippet)
        {
            Atlas = atlas;
            Callback = callback;
            Snippet = snippet;
            if (Atlas != null)
            {
                if (Snippet != null)
                {
                    // Verification needs the snippet's queries, so it is skipped when no snippet
                    // is given; Verify then stays null.
                    Verify = new VerifyConnectionViewModel(Atlas);

                    var param = new VerifyConnectionParameter(Snippet.Snippet.Queries)
                        .AlwaysShowDialog(false);

                    Verify.VerifyConnections(param);
                }

                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.ImportSnippets.MapDataSources);
            }
        }

        private IMapSnippetDataSourcesCallback Callback { get; set; }

        public VerifyConnectionViewModel Verify { get; private set; }

        private IAtlasController Atlas { get; set; }

        private SnippetNode Snippet { get; set; }

        public static MapSnippetDataSourcesViewModel Sample
        {
            get
            {
                try
                {
                    // Built with all nulls so the constructor skips verification; a sample snippet
                    // and three empty connection groups are filled in afterwards for the designer.
                    MapSnippetDataSourcesViewModel result = new MapSnippetDataSourcesViewModel(null, null, null);
                    result.Snippet = SnippetNode.CreateSample("Test", CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary.SnippetPresentationType.Balance);
                    result.Verify = new VerifyConnectionViewModel(null);
                    result.Verify.Connections = new List<ConnectionGroup>();
                    result.Verify.Connections.Add(new ConnectionGroup("AX2012", new List<QueryItem>(), result.Verify));
                    result.Verify.Connections.Add(new ConnectionGroup("AX2009", new List<QueryItem>(), result.Verify));
                    result.Verify.Connections.Add(new ConnectionGroup("AXSalesCube", new List<QueryItem>(), result.Verify));
                    return result;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        #region IHelpSource Members

        public HelpViewModel Help { get; set; }

        #endregion

        /// <summary>
        /// A new RelayCommand is created on every read, so each binding keeps the instance it
        /// fetched, and CanExecute reads Verify each time it is evaluated.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        // Connections are replaced before the callback runs, so the callback
                        // receives the snippet after remapping.
                        Verify.ReplaceConnections();
                        var snippet = Snippet.Snippet;
                        Callback.OnMapDataSourcesCompleted(snippet);
                    },
                    () =>
                    {
                        // Requires Verify, which exists only when atlas and snippet were both
                        // given, or after Sample has set it.
                        return Verify.CanReplaceConnections;
                    });
            }
        }
    }
}
