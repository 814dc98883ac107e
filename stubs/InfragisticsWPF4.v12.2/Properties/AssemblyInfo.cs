// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.v12.2): assembly identity of the suite's
// core assembly.
using System.Reflection;

[assembly: AssemblyTitle("InfragisticsWPF4.v12.2")]
[assembly: AssemblyVersion(Infragistics.AssemblyVersion.Version)]
