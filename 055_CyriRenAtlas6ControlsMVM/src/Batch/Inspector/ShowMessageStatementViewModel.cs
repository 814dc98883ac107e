/*
 * Exposes a show-message step for the batch list, holding Message for binding and mirroring it
 * into the underlying ShowMessageStatement.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class ShowMessageStatementViewModel : StatementViewModel
    {
        private readonly ShowMessageStatement _statement;

        private string _message;

        public ShowMessageStatementViewModel()
        {
            _statement = new ShowMessageStatement();
        }

        public string Message
        {
            get { return _message; }
            set
            {
                Set(() => Message, ref _message, value);
                _statement.Message = value;
                // Notifies all properties so that Title, which is built from Message, is refreshed
                // as well.
                RaisePropertyChanged(string.Empty);
            }
        }

        public override Statement Statement => _statement;

        public override string Title => $"{AtlasLabel.Instance.Display} ({Message})";
    }
}
