/*
 * Runs a two-step wizard that moves or copies an existing snippet: first choose move or copy, then
 * pick a destination folder and title. The choice arrives through the OnMoveCompleted delegate
 * given to the first step, which stores it and appends the location step. The location selector
 * then calls OnSelectLocationCompleted. That method saves the snippet through the callback,
 * deletes the source file for a move, shows a summary and notifies the callback. A shared
 * ImportSnippetContext, seeded with the snippet's title and workspace, carries the destination.
 * Its IsSnippetExists flag chooses between plain and replace wording for the location step's Next
 * label.
 */
using System;

using GalaSoft.MvvmLight.Command;

using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class MoveCopySnippetWizard : GalaSoft.MvvmLight.ViewModelBase, INavigation
    {
        private const string MoveCopySnippetTitle = "Move/Copy Snippet";

        private const string SelectLocationTitle = "Select Location";

        private const string MoveLabel = "Move";

        private const string CopyLabel = "Copy";

        private const string MoveReplaceLabel = "Move and replace";

        private const string CopyReplaceLabel = "Copy and replace";
        public MoveCopySnippetWizard(IAtlasController atlas, IWorkspace workspace, Wizards.SnippetsLibrary.SnippetNode snippet, IMoveCopySnippetWizardCallback callback)
        {
            Atlas = atlas;
            Snippet = snippet;
            Callback = callback;
            // The context starts with the snippet's current title, so the destination name
            // defaults to the same title; snippet.Title is read here, before
            // MoveCopySnippetViewModel checks the snippet for null.
            Context = new ImportSnippetContext
            {
                SnippetTitle = snippet.Title,
                Workspace = workspace
            };
            System.ComponentModel.PropertyChangedEventManager.AddHandler(Context, OnSnippetExistStateChanged, GetPropertyName(() => Context.IsSnippetExists));
            Wizard = new Wizard();
            var moveCopyModel = new MoveCopySnippetViewModel(Atlas, snippet, OnMoveCompleted);
            // Navigation reads Callback.Navigation, so the callback must be non-null when this
            // step is built.
            var moveCopyStep = new WizardItem(Wizard) { Title = MoveCopySnippetTitle, Content = moveCopyModel, NextCommand = moveCopyModel.MoveCopyCommand, BackCommand = Navigation.BackCommand };
            Wizard.NumSteps = 2;
            Wizard.Items.Add(moveCopyStep);
            Wizard.SetActive(moveCopyStep, true);
        }

        void OnSnippetExistStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateWizardLabel();
        }

        ImportSnippetContext Context { get; set; }

        public Wizard Wizard { get; set; }

        private Wizards.SnippetsLibrary.SnippetNode Snippet { get; set; }

        private IMoveCopySnippetWizardCallback Callback { get; set; }

        IAtlasController Atlas { get; set; }

        public Navigation Navigation { get { return Callback.Navigation; } }

        private WizardItem SelectLocationStep { get; set; }

        /// <summary>
        /// Stores the user's choice before building the location step, so the UpdateWizardLabel
        /// call below picks the matching move or copy wording.
        /// </summary>
        void OnMoveCompleted(bool isMove)
        {
            IsMoveSnippet = isMove;
            var viewModel = new WorkspaceFolderSelectorViewModel(Atlas, Navigation, Context, OnSelectLocationCompleted)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.SnippetsManager.MoveCopyLocation)
            };
            var selectLocationStep = new WizardItem(Wizard) { Title = SelectLocationTitle, Content = viewModel, NextCommand = viewModel.NextCommand, BackCommand = Wizard.PreviousItemCommand };
            // Kept so that later IsSnippetExists changes relabel this step.
            SelectLocationStep = selectLocationStep;
            var step = selectLocationStep;
            UpdateWizardLabel();
            Wizard.ClearForwardHistory();
            Wizard.Items.Add(step);
            Wizard.SetActive(step, true);
        }

        private bool IsMoveSnippet { get; set; }

        void UpdateWizardLabel()
        {
            // Before the location step exists there is nothing to relabel.
            if (SelectLocationStep != null && Context != null)
            {
                if (Context.IsSnippetExists)
                {
                    // Example: a move onto an existing snippet gives "Move and replace", and a
                    // copy to a free name gives "Copy".
                    SelectLocationStep.NextLabel = IsMoveSnippet ? MoveReplaceLabel : CopyReplaceLabel;
                }
                else
                {
                    SelectLocationStep.NextLabel = IsMoveSnippet ? MoveLabel : CopyLabel;
                }
            }
        }

        /// <summary>
        /// Reads the destination from this wizard's own Context and ignores the context argument.
        /// </summary>
        void OnSelectLocationCompleted(ImportSnippetContext context)
        {
            try
            {
                var workspace = Context.Workspace;
                var isMove = IsMoveSnippet;
                var snippet = Snippet.Snippet;
                var title = Context.SnippetTitle;
                var directory = Context.Directory;
                var file = Snippet.File;

                // The destination is saved before any deletion, so a failed save goes to the catch
                // below with the source file still in place.
                Callback.SaveSnippet(workspace, directory, snippet, title);

                // For a move, the source file is deleted only if it still exists, so a source that
                // is already gone does not make the move fail.
                if (isMove && System.IO.File.Exists(file.FileName))
                {
                    System.IO.File.Delete(file.FileName);
                }

                var message = new System.Text.StringBuilder();
                // Example summary for a moved snippet titled Sales: "Moved snippet 'Sales' to:",
                // followed by the workspace title line and the folder name line.
                if (isMove)
                {
                    message.AppendLine(string.Format(
                        "Moved snippet '{0}' to:",
                        title));
                }
                else
                {
                    message.AppendLine(string.Format(
                        "Copied snippet '{0}' to:",
                        title));
                }
                message.AppendLine(string.Format(
                    "Workspace: {0}",
                    workspace.Title));
                message.AppendLine(string.Format(
                    "Folder: {0}",
                    string.Join(", ", new string[] { directory.Name })));

                Atlas.View.ShowInfoMessage(message.ToString());

                // The callback is notified only after the save, the deletion and the message have
                // all succeeded.
                Callback.OnMoveCompleted();
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage(
                    string.Format("Failed to {0} the snippet", IsMoveSnippet ? "move" : "copy"),
                    ex);
            }
        }
    }
}
