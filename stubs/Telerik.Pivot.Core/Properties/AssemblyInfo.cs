// Stand-in for Telerik UI for WPF pivot engine (Telerik.Pivot.Core): assembly identity and the
// suite's pivot XAML namespace.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Pivot.Core")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation/pivot", "Telerik.Pivot.Core")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation/pivot", "Telerik.Pivot.Core.Fields")]
