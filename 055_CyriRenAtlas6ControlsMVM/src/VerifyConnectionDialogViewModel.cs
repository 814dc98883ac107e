/*
 * Wraps a VerifyConnectionViewModel as a dialog. The constructor points the inner model's
 * CloseAction at this dialog's CloseRequest event. GetDialogParameter describes a 350 by 320
 * window, titled by Title and not docked beside the pane.
 */
using System;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class VerifyConnectionDialogViewModel : IViewModelDialog
    {
        public VerifyConnectionDialogViewModel(VerifyConnectionViewModel verifyConnection)
        {
            VerifyConnection = verifyConnection;
            // This assignment replaces any CloseAction the inner model already had. If
            // CloseRequest has no subscriber, closing does nothing.
            VerifyConnection.CloseAction = OnCloseRequest;
        }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        /// <summary>
        /// Builds a new instance with fixed sample text on each read.
        /// </summary>
        public static VerifyConnectionDialogViewModel Sample
        {
            get
            {
                return new VerifyConnectionDialogViewModel(VerifyConnectionViewModel.Sample)
                {
                    Title = "Manage data sources",
                    Subtitle = "Manage data sources in document"
                };
            }
        }

        public event Action CloseRequest;

        public VerifyConnectionViewModel VerifyConnection { get; set; }

        private void OnCloseRequest()
        {
            CloseRequest?.Invoke();
        }

        public ShowDialogParameter GetDialogParameter()
        {
            return new ShowDialogParameter(this)
                        .SetTitle(Title)
                        .SetWidth(350)
                        .SetHeight(320)
                        .DockBesidePane(false);
        }
    }
}
