// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): assembly identity and the suite's XAML
// namespace for its core controls.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.TransitionEffects")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.DragDrop")]
