// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.ExcelExporter.v12.2):
// assembly identity.
using System.Reflection;

[assembly: AssemblyTitle("InfragisticsWPF4.DataPresenter.ExcelExporter.v12.2")]
[assembly: AssemblyVersion(Infragistics.AssemblyVersion.Version)]
