// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.Reporting.v12.2): assembly identity and
// the suite's XAML namespace for its reporting.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("InfragisticsWPF4.Reporting.v12.2")]
[assembly: AssemblyVersion(Infragistics.AssemblyVersion.Version)]
[assembly: XmlnsDefinition("http://infragistics.com/Reporting", "Infragistics.Windows.Reporting")]
