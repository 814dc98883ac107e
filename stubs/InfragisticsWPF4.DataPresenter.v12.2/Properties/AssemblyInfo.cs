// Stand-in for Infragistics WPF 12.2 (InfragisticsWPF4.DataPresenter.v12.2): assembly identity and
// the suite's XAML namespace for its data presenter.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("InfragisticsWPF4.DataPresenter.v12.2")]
[assembly: AssemblyVersion(Infragistics.AssemblyVersion.Version)]
[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]
