// Stand-in for Telerik UI for WPF diagrams (Telerik.Windows.Controls.Diagrams): assembly identity and
// the suite's XAML namespace for the diagram.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Windows.Controls.Diagrams")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Diagrams")]
