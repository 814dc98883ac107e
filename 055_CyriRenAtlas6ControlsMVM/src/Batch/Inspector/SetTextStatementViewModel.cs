/*
 * Exposes a set-text step for the batch list. ControlName and Text are held in fields for binding
 * and are mirrored into the underlying SetTextStatement on every set.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Inspector
{
    public class SetTextStatementViewModel : StatementViewModel
    {
        private string _controlName;

        private readonly SetTextStatement _statement;

        private string _text;

        public SetTextStatementViewModel()
        {
            _statement = new SetTextStatement();
        }

        public string ControlName
        {
            get { return _controlName; }
            set
            {
                Set(() => ControlName, ref _controlName, value);
                _statement.ControlName = value;
                // Raised for all properties so that Title, which combines both values, is
                // refreshed. This happens even when Set found no change.
                RaisePropertyChanged(string.Empty);
            }
        }

        public override Statement Statement => _statement;

        public string Text
        {
            get { return _text; }
            set
            {
                Set(() => Text, ref _text, value);
                _statement.Text = value;
                RaisePropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// For example, ControlName "A1" and Text "x" give the SetText label followed by "(A1 =
        /// x)".
        /// </summary>
        public override string Title => $"{AtlasLabel.Instance.SetText} ({ControlName} = {Text})";

        /// <summary>
        /// A null result from the pick leaves ControlName unchanged.
        /// </summary>
        public RelayCommand PickRangeCommand => new RelayCommand(() => ControlName = ParentHost.PickRange("Select control to insert text") ?? ControlName);
    }
}
