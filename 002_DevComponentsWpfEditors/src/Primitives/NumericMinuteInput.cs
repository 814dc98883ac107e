using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace DevComponents.WpfEditors.Primitives
{
    /// <summary>
    /// Represents a numeric editor for minute part 0-59
    /// </summary>
    [DesignTimeVisible(false)]
    public class NumericMinuteInput : EditorIntegerInput, IDateTimePartInput
    {
        /// <summary>
        /// Creates the editor for minute part
        /// </summary>
        public NumericMinuteInput()
        {
            // Bounds 0 to 59 limit the editor to valid minute values; MinValue is set before
            // MaxValue.
            this.MinValue = 0;
            this.MaxValue = 59;
        }

        /// <summary>
        /// Explicit implementation, so Part is reachable only through IDateTimePartInput and always
        /// reports Minute.
        /// </summary>
        eDateTimePart IDateTimePartInput.Part
        {
            get { return eDateTimePart.Minute; }
        }
    }
}
