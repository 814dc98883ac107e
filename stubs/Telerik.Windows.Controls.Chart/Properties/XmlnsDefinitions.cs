// Stand-in for Telerik UI for WPF charting (Telerik.Windows.Controls.Chart): the suite's XAML
// namespace for charts, axes, series and behaviours.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]
