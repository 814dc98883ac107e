// Stand-in for Telerik UI for WPF rich text editor (Telerik.Windows.Controls.RichTextBox): assembly
// identity and the suite's XAML namespace for the editor.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Windows.Controls.RichTextBox")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
