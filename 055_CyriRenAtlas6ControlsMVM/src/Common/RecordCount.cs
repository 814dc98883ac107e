/*
 * A bindable label and value with a visibility flag and a back-reference to its IRecordCount
 * owner. Value, Callback and IsVisible raise property-changed through MVVM Light's Set, but Label
 * is a plain auto-property and raises nothing.
 */
using System.Linq.Expressions;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class RecordCount : ViewModelBase
    {
        private object _value;
        private IRecordCount _callback;
        /// <summary>
        /// Visible unless the owner hides it.
        /// </summary>
        private bool _isVisible = true;

        public RecordCount(string label, IRecordCount callback)
        {
            _callback = callback;
            Label = label;	
        }        
        
        public string Label { get; set; }
        public object Value
        {
            get { return _value; }
            set
            {
                // Set raises PropertyChanged only when the new value differs. Value is typed
                // object, so setting a boxed 5 twice still counts as equal and raises once.
                Set(() => Value, ref _value, value);
            }
        }

        public IRecordCount Callback
        {
            get { return _callback; }
            set
            {
                Set(() => Callback, ref _callback, value);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                Set(() => IsVisible, ref _isVisible, value);
            }
        }
    }
}
