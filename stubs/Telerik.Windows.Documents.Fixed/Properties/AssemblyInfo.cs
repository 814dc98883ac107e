// Stand-in for Telerik UI for WPF fixed documents (Telerik.Windows.Documents.Fixed): assembly identity.
using System.Reflection;

[assembly: AssemblyTitle("Telerik.Windows.Documents.Fixed")]
