using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfEditors.Primitives
{
	/// <summary>
    /// Represents editor day name label displayed into DayNamesTable in MonthCalendarDisplay.
	/// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class MonthCalendarDayNameLabel : System.Windows.Controls.Label
	{
		#region Static Constructor
		/// <summary>
		/// Overriding the default style key makes the theme style keyed by this type apply instead
		/// of the Label style.
		/// </summary>
		static MonthCalendarDayNameLabel()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendarDayNameLabel), new FrameworkPropertyMetadata(typeof(MonthCalendarDayNameLabel)));
		}
		#endregion
	}
}
