// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.Editors.v12.2): assembly identity and the
// suite's XAML namespace for its editors.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("InfragisticsWPF4.Editors.v12.2")]
[assembly: AssemblyVersion(Infragistics.AssemblyVersion.Version)]
[assembly: XmlnsDefinition("http://infragistics.com/Editors", "Infragistics.Windows.Editors")]
