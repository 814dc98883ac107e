// Stand-in for DevComponents DotNetBar for WPF (DevComponents.WpfRibbon): the ribbon control, a
// plain WPF TabControl. LicenseKey holds the key the application hands the suite; nothing here
// checks it.
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    public class Ribbon : TabControl
    {
        public string LicenseKey { get; set; }
    }
}

namespace DevComponents.WpfRibbon
{
    /// <summary>
    /// A ribbon button: a plain WPF Button.
    /// </summary>
    public class ButtonItem : Button
    {
    }

    /// <summary>
    /// A ribbon label: a plain WPF Label.
    /// </summary>
    public class LabelItem : Label
    {
    }

    /// <summary>
    /// A ribbon item hosting any WPF content: a plain WPF ContentControl.
    /// </summary>
    public class ContainerControl : ContentControl
    {
    }
}
