// Stand-in for Telerik UI for WPF data visualization (Telerik.Windows.Controls.DataVisualization):
// assembly identity and the suite's XAML namespace for sparklines.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Windows.Controls.DataVisualization")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Sparklines")]
