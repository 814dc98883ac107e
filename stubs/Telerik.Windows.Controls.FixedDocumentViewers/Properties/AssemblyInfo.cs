// Stand-in for Telerik UI for WPF PDF viewer (Telerik.Windows.Controls.FixedDocumentViewers): assembly
// identity and the suite's XAML namespace for the viewer.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Windows.Controls.FixedDocumentViewers")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
