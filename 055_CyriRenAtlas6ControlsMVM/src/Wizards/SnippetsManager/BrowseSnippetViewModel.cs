/*
 * Lets the user pick a snippet file, shows a preview of it and hands the chosen file to a callback
 * when Next is invoked. The browse command records the file in SnippetFile before parsing, so Next
 * becomes available even when the preview fails to load.
 */
using System;
using System.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class BrowseSnippetViewModel : ViewModelBase, IHelpSource
    {
        private FileInfo _snippetFile;

        public BrowseSnippetViewModel(IAtlasController atlas, IBrowseSnippetCallback callback)
        {
            Atlas = atlas;
            Callback = callback;
            Preview = new SnippetPreviewViewModel(Atlas);

            // Help is only built when a controller is present, so the design-time Sample (null
            // controller) has no help.
            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.ImportSnippets.Browse);
            }
        }

        public IAtlasController Atlas { get; set; }
        
        public IBrowseSnippetCallback Callback { get; set; }

        public RelayCommand BrowseFileCommand => new RelayCommand(() =>
        {
            FileInfo file = Atlas.View.ShowOpenDialog("Browse snippet to import", Atlas.IO.GetDialogFilter(typeof(AtlasSnippet)));
            if (file != null)
            {
                // Set before deserializing: a file that fails to parse stays selected.
                SnippetFile = file;

                try
                {
                    // The chosen file is parsed as an AtlasSnippet and wrapped in a parentless
                    // SnippetNode so the preview view model can show it; any parse error becomes
                    // an error message instead of propagating.
                    AtlasSnippet loadedSnippet = AtlasIO.Deserialize<AtlasSnippet>(file.OpenRead());
                    Preview.LoadSnippet(new SnippetNode(null, loadedSnippet));
                }
                catch (Exception e)
                {
                    Atlas.ShowErrorMessage("Failed to load snippet", e);
                }

            }
        });

        public SnippetPreviewViewModel Preview { get; set; }

        public FileInfo SnippetFile
        {
            get { return _snippetFile; }
            set { Set(() => SnippetFile, ref _snippetFile, value); }
        }

        /// <summary>
        /// Executable only once a file has been chosen; passes that file, not the parsed snippet,
        /// to the callback.
        /// </summary>
        public RelayCommand NextCommand => new RelayCommand(() =>
        {
            Callback.OnBrowseCompleted(SnippetFile);
        }, () => SnippetFile != null);

        #region UI Test Data

        public static BrowseSnippetViewModel Sample => new BrowseSnippetViewModel(null, null);

        #endregion

        public HelpViewModel Help { get; set; }
    }
}
