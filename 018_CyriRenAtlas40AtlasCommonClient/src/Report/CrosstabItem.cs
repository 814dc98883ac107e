/*
 * Immutable pairing of a label with a value of any type, both set only by the constructor.
 */
namespace CyriRen.Atlas40.AtlasCommonClient.Report
{
    public class CrosstabItem
    {
        private string _label;
        private object _value;

        public CrosstabItem(string label, object value)
        {
            _label = label;
            _value = value;
        }

        public string Label
        {
            get { return _label; }
        }

        public object Value
        {
            get { return _value; }
        }
    }
}
