// Stand-in for Telerik UI for WPF docking (Telerik.Windows.Controls.Docking): assembly identity and
// the suite's XAML namespace for docking.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Windows.Controls.Docking")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Docking")]
