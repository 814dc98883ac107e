/*
 * Adapts a FieldViewModel for the selector list, exposing its name, a label text and a check
 * state.
 */
using CyriRen.Atlas6.Designer.DB.MVM.ViewModel.ProjectExplorer;

namespace CyriRen.Atlas6.Designer.DB.MVM.ViewModel.Editor
{
    public class FieldViewModelWrapper
    {
        private FieldViewModel _fieldVm;

        public FieldViewModelWrapper(FieldViewModel fieldVm)
        {
            _fieldVm = fieldVm;
        }

        public string Name
        {
            get { return FieldVm.Name; }
        }

        public string Label
        {
            // A field with no label shows as an empty string, so the label filter's null test only
            // skips a label with a null value.
            get { return FieldVm.Label == null ? "" : FieldVm.Label.LabelValue; }
        }

        public FieldViewModel FieldVm
        {
            get { return _fieldVm; }
        }

        /// <summary>
        /// Lives on the wrapper, not the field, so check state resets whenever the selector
        /// rebuilds its wrappers.
        /// </summary>
        public bool IsChecked { get; set; }
    }
}
