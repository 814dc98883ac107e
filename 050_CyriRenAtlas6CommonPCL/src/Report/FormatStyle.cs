/*
 * Holds a label, a name and a presence flag as settable properties. The fields start as empty
 * strings and false, so a fresh instance never yields null until null is assigned.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public class FormatStyle
    {
        private string _label = string.Empty;
        private string _name = string.Empty;
        private bool _present = false;

        public string Label {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public bool Present
        {
            get
            {
                return _present;
            }
            set
            {
                _present = value;
            }
        }

    }
}
