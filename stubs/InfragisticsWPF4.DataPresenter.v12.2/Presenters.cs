// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): the element that
// shows one data record (row) of a grid and the element that shows a field's label, plain WPF
// ContentControls.
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public class DataRecordPresenter : ContentControl
    {
    }

    /// <summary>
    /// The label (header) of a field.
    /// </summary>
    public class LabelPresenter : ContentControl
    {
        public Field Field { get; set; }
    }
}
