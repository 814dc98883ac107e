/*
 * Lets the user edit the metadata of a snippet's first query and then hands the snippet on. The
 * constructor finds or creates that query's MetaData and loads it into MetaDataEditor. NextCommand
 * writes the editor's values back into the same object and passes the snippet to
 * CompletedCallback.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetMetaDataViewModel : ViewModelBase
    {
        public SnippetMetaDataViewModel(IAtlasController atlas, AtlasSnippet snippet, Action<AtlasSnippet> completedCallback)
        {
            Atlas = atlas;
            Snippet = snippet;
            CompletedCallback = completedCallback;

            MetaDataEditor = new MetaDataEditorViewModel(Atlas, new MetaDataViewModel());

            // Only the first query is used; a null snippet or one with no queries leaves
            // QueryMetaData null and the editor empty.
            if (Snippet != null && Snippet.Queries.Any())
            {
                IQuery query = Snippet.Queries.First();
                ClientQuery clientQuery = query as ClientQuery;
                UploadQuery uploadQuery = query as UploadQuery;

                QueryMetaData = null;

                if (clientQuery != null)
                {
                    // A query without metadata gets a new empty MetaData attached to it, so the
                    // object the editor later writes into belongs to the snippet itself.
                    if (clientQuery.MetaData != null)
                        QueryMetaData = clientQuery.MetaData;
                    else
                        clientQuery.MetaData = QueryMetaData = new MetaData();
                }

                else if (uploadQuery != null)
                {
                    if (uploadQuery.MetaData != null)
                        QueryMetaData = uploadQuery.MetaData;
                    else
                        uploadQuery.MetaData = QueryMetaData = new MetaData();
                }

                // Queries that are neither ClientQuery nor UploadQuery leave QueryMetaData null,
                // and nothing is loaded.
                if (QueryMetaData != null)
                {
                    MetaDataEditor.MetaData.Load(QueryMetaData);
                }
            }
        }

        private IAtlasController Atlas { get; set; }
        private AtlasSnippet Snippet { get; set; }
        private Action<AtlasSnippet> CompletedCallback { get; set; }
        private MetaData QueryMetaData { get; set; }

        public MetaDataEditorViewModel MetaDataEditor { get; set; }

        public RelayCommand BackCommand { get; set; }

        public static SnippetMetaDataContainerViewModel Sample
        {
            get
            {
                // With null arguments the metadata lookup is skipped, so the design-time sample
                // has only an empty editor and a no-op BackCommand.
                SnippetMetaDataContainerViewModel vm = new SnippetMetaDataContainerViewModel(null, null, null);
                vm.BackCommand = new RelayCommand((() =>
                {
                }));

                return vm;
            }
        }


        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand((() =>
                {
                    try
                    {
                        // Writes the edited values into the query's metadata object before the
                        // callback receives the snippet that holds it.
                        MetaDataEditor.MetaData.UpdateModel(QueryMetaData);

                        CompletedCallback.Invoke(Snippet);
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when editing snippet's metadata", ex);
                    }
                }));
            }
        }
    }
}
