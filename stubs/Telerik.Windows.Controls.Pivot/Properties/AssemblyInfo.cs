// Stand-in for Telerik UI for WPF pivot controls (Telerik.Windows.Controls.Pivot): assembly identity
// and the suite's XAML namespace for the pivot grid and field list.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Windows.Controls.Pivot")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
