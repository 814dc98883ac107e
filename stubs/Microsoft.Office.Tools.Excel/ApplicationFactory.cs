// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Excel: the factory the Excel host hands its
// add-ins, to make their task panes and ribbons with.
namespace Microsoft.Office.Tools.Excel
{
    public interface ApplicationFactory : Factory
    {
    }

    public class ApplicationFactoryClass : FactoryClass, ApplicationFactory
    {
    }
}
