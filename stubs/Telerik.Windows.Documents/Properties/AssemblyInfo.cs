// Stand-in for Telerik UI for WPF document model (Telerik.Windows.Documents): assembly identity and
// the suite's XAML namespace for the document model.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Windows.Documents")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Documents.Model")]
