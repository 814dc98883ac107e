// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Outlook: the factory the Outlook host hands its
// add-ins, to make their task panes and ribbons with.
namespace Microsoft.Office.Tools.Outlook
{
    public interface ApplicationFactory : Factory
    {
    }

    public class ApplicationFactoryClass : FactoryClass, ApplicationFactory
    {
    }
}
