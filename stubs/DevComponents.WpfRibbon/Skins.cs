// Stand-in for DevComponents DotNetBar for WPF (DevComponents.WpfRibbon): the Office 2007 blue,
// silver and black skins, resource dictionaries merged into a control's resources.
using System.Windows;

namespace DevComponents.WpfRibbon.themes
{
    public class BlueSkin : ResourceDictionary
    {
    }

    public class GraySkin : ResourceDictionary
    {
    }

    public class BlackSkin : ResourceDictionary
    {
    }
}
