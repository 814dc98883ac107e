// Stand-in for DevComponents DotNetBar for WPF (DevComponents.WpfRibbon): assembly identity.
using System.Reflection;

[assembly: AssemblyTitle("DevComponents.WpfRibbon")]
[assembly: AssemblyVersion("1.0.0.0")]
