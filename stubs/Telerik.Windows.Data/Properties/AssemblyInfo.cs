// Stand-in for Telerik UI for WPF data (Telerik.Windows.Data): assembly identity and the suite's XAML
// namespace for its data types.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Windows.Data")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Data")]
