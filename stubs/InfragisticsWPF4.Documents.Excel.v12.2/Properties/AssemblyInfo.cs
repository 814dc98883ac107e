// Stand-in for Infragistics 12.2 (InfragisticsWPF4.Documents.Excel.v12.2): assembly identity.
using System.Reflection;

[assembly: AssemblyTitle("InfragisticsWPF4.Documents.Excel.v12.2")]
[assembly: AssemblyVersion(Infragistics.AssemblyVersion.Version)]
