/*
 * Tree node that carries only a fixed text label, set once at construction.
 */
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.ViewModel
{
    public class LabelNodeViewModel : NodeViewModel
    {
        private readonly string _label;
        public LabelNodeViewModel(string label)
        {
            _label = label;
        }
        public string Label { get { return _label; } }
    }
}
