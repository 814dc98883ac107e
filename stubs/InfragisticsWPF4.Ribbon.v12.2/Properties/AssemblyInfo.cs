// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.Ribbon.v12.2): assembly identity and
// the suite's XAML namespace for its ribbon.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("InfragisticsWPF4.Ribbon.v12.2")]
[assembly: AssemblyVersion(Infragistics.AssemblyVersion.Version)]
[assembly: XmlnsDefinition("http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon")]
