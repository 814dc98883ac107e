/*
 * View model for the first move/copy step. The user picks move or copy through IsMove, and the
 * command passes that choice to the owning wizard's callback. An exception from the callback is
 * caught and shown as an error that names the chosen operation.
 */
using System;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class MoveCopySnippetViewModel : ViewModelBase, IHelpSource
    {
        public MoveCopySnippetViewModel(IAtlasController atlas, SnippetNode snippet, Action<bool> nextCallback)
        {
            // The snippet must be non-null at construction; CanExecute checks Snippet again
            // because the public setter can clear it later.
            if (snippet == null)
            {
                throw new NullReferenceException("Snippet cannot be null when Moving/Copying snippet");
            }

            Atlas = atlas;
            Snippet = snippet;
            NextCallback = nextCallback;
            // Help is created only when an atlas is given; Help has no setter, so this constructor
            // is the only place it can be assigned.
            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.SnippetsManager.MoveCopy);
            }
        }

        private IAtlasController Atlas { get; set; }

        public SnippetNode Snippet { get; set; }

        private Action<bool> NextCallback { get; set; }

        public static MoveCopySnippetViewModel Sample
        {
            get
            {
                return new MoveCopySnippetViewModel(null, null, null)
                {
                    Snippet = SnippetNode.CreateSample("Test", CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary.SnippetPresentationType.Balance),
                };
            }
        }
        private bool _isMove;
        public bool IsMove
        {
            get
            {
                return _isMove;
            }
            set
            {
                Set(() => IsMove, ref _isMove, value);
            }
        }

        public RelayCommand MoveCopyCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        OnMoveCompleted();
                    },
                    () =>
                    {
                        return Snippet != null;
                    });
            }
        }

        /// <summary>
        /// Errors thrown by the callback, such as while the next step is being built, are reported
        /// through Atlas rather than propagated, so Atlas must be non-null for them.
        /// </summary>
        private void OnMoveCompleted()
        {
            try
            {
                NextCallback.Invoke(IsMove);
            }
            catch (Exception ex)
            {
                // Example: with IsMove false the message reads "Failed to copy the snippet".
                Atlas.ShowErrorMessage(
                    string.Format("Failed to {0} the snippet", IsMove ? "move" : "copy"),
                    ex);
            }
        }

        #region IHelpSource Members

        public HelpViewModel Help { get; }

        #endregion
    }
}
