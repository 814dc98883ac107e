/*
 * Drives the share-snippet page: it offers two share modes, checks the snippet's query connections
 * and writes the snippet to a file the user picks. The constructor selects the save-to-PC mode
 * and, when a snippet is given, starts connection checking through Verify. ShareCommand asks
 * Verify to replace connections, serializes the snippet and then calls CompletedCallback. Sample
 * builds a design-time instance with fake services and connection groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.ServiceType;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class ShareSnippetViewModel : ViewModelBase, IHelpSource
    {
        private string _snippetTitle;

        public IAtlasController Atlas { get; set; }
        public SnippetNode Snippet { get; set; }
        public Action CompletedCallback { get; set; }

        public ShareSnippetModeViewModel SharePC { get; set; }
        public ShareSnippetModeViewModel ShareEmail { get; set; }

        public ShareSnippetViewModel(IAtlasController atlas, SnippetNode snippet, Action completedCallback)
        {
            Atlas = atlas;
            Snippet = snippet;
            CompletedCallback = completedCallback;

            // share modes
            SharePC = new ShareSnippetModeViewModel("Save to PC", OnShareChanged)
            {
                IsSelected = true
            };

            ShareEmail = new ShareSnippetModeViewModel("Attach to an email", OnShareChanged)
            {

            };

            if (Snippet != null)
            {
                SnippetTitle = snippet.Title;
                Verify = new VerifyConnectionViewModel(Atlas);
                VerifyConnectionParameter par = new VerifyConnectionParameter(Snippet.Snippet.Queries).AlwaysShowDialog(false);
                Verify.VerifyConnections(par);
            }

            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.SnippetsManager.Share);
            }
        }

        /// <summary>
        /// Called when either option becomes selected; the body does nothing, so selecting one
        /// option does not clear the other.
        /// </summary>
        private void OnShareChanged(ShareSnippetModeViewModel share)
        {

        }

        public VerifyConnectionViewModel Verify { get; set; }

        public string SnippetTitle
        {
            get { return _snippetTitle; }
            set { Set(() => SnippetTitle, ref _snippetTitle, value); }
        }

        public RelayCommand BackCommand { get; set; }

        public static ShareSnippetViewModel Sample
        {
            get
            {
                try
                {
                    // All arguments are null, so the constructor skips verification and help; the
                    // sample then sets the snippet, title and Verify itself.
                    ShareSnippetViewModel vm = new ShareSnippetViewModel(null, null, null);
                    vm.BackCommand = new RelayCommand((() =>
                    {
                    }));

                    vm.Snippet = SnippetNode.CreateSample("Test", SnippetPresentationType.Balance);  
                    vm.SnippetTitle = vm.Snippet.Title;
                    vm.Verify = new VerifyConnectionViewModel(null);
                    vm.Verify.ValidServices = new List<ServiceViewModel>();
                    vm.Verify.ValidServices.Add(new ServiceViewModel(new AxService { InstanceName = "AX2012" }));
                    vm.Verify.ValidServices.Add(new ServiceViewModel(new AxService { InstanceName = "AX2009" }));
                    vm.Verify.Connections = new List<ConnectionGroup>();
                    vm.Verify.Connections.Add(new ConnectionGroup("AX2012", new List<QueryItem>(), vm.Verify) { TargetServiceName = vm.Verify.ValidServices.First().Name});
                    vm.Verify.Connections.Add(new ConnectionGroup("AX2009", new List<QueryItem>(), vm.Verify) { TargetServiceName = "AX2009" });
                    vm.Verify.Connections.Add(new ConnectionGroup("AXSalesCube", new List<QueryItem>(), vm.Verify));
                    return vm;
                }
                catch(Exception e)
                {
                    // The failure is rethrown as a plain Exception whose message is the original's
                    // full text, stack trace included.
                    throw new Exception(e.ToString() );
                }
               
            }
        }


        /// <summary>
        /// Each read builds a new command whose delegates read the mode flags, title and Verify
        /// state at call time.
        /// </summary>
        public RelayCommand ShareCommand
        {
            get
            {
                return new RelayCommand((() =>
                {
                   
                    try
                    {
                        if (SharePC.IsSelected)
                        {
                            // Connections are replaced in the snippet before serializing, so the
                            // saved file carries the replaced connections.
                            Verify.ReplaceConnections();

                            // The suggested name is the title plus the extension; for example, a
                            // title of Sales gives Sales.Atlas6Snippet.
                            FileInfo file = Atlas.View.ShowSaveDialog("Export snippet",
                                Atlas.IO.GetDialogFilter(typeof (AtlasSnippet)),
                                string.Format("{0}.{1}", SnippetTitle, "Atlas6Snippet"));
                            // A null result means the dialog was dismissed: nothing is written and
                            // the completed callback is not called.
                            if (file != null)
                            {
                                // FileInfo.OpenWrite does not truncate an existing file, so the
                                // old file is deleted first to leave no trailing bytes from a
                                // longer earlier version.
                                if (file.Exists) file.Delete();
                                using (Stream stream = file.OpenWrite())
                                {
                                    AtlasIO.Serialize(Snippet.Snippet, stream);
                                }
                                if (CompletedCallback != null) CompletedCallback.Invoke();
                            }
                        }
                        else
                        {
                            Atlas.ShowErrorMessage("Unsupported share mode");
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to shared snippet", ex);
                    }
                }),
                    (() =>
                    {
                        // The PC option enables the command only when connections can be replaced
                        // and the title is non-empty. The email option enables it on its own, and
                        // running it then shows the unsupported-mode message unless PC is also
                        // selected.
                        return (Verify.CanReplaceConnections && !string.IsNullOrEmpty(SnippetTitle) && SharePC.IsSelected) || ShareEmail.IsSelected;
                    }));
            }
        }

        public HelpViewModel Help { get; }
    }
}
