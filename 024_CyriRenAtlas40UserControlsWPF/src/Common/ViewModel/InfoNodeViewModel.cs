/*
 * A tree node holding only a text label, raising a "Label" property change whenever the label is
 * set.
 */
namespace CyriRen.Atlas40.UserControlsWPF.Common.ViewModel
{
    public class InfoNodeViewModel : NodeViewModel
    {
        private string _label;

        public InfoNodeViewModel(string label)
        {
            this._label = label;
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                this._label = value;
                this.RaisePropertyChanged("Label");
            }
        }
    }
}
