/*
 * An empty marker interface for an Excel name; it declares no members.
 */
namespace CyriRen.Atlas6.CommonClient.AddIn.Excel
{
    public interface IName
    {
    }
}
