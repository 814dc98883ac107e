// Stand-in for the VSTO runtime's Microsoft.Office.Tools.Word: the factory the Word host hands its
// add-ins, to make their task panes and ribbons with.
namespace Microsoft.Office.Tools.Word
{
    public interface ApplicationFactory : Factory
    {
    }

    public class ApplicationFactoryClass : FactoryClass, ApplicationFactory
    {
    }
}
