// Stand-in for Telerik UI for WPF theming (Telerik.Windows.Controls): the application-wide theme
// that suite controls take their look from. Plain WPF styles stay in force.
namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    public static class StyleManager
    {
        public static Theme ApplicationTheme { get; set; }
    }
}
