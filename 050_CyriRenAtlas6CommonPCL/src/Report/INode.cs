/*
 * A report node that exposes only its data, as a read-only object.
 */
namespace CyriRen.Atlas6.Common.PCL.Report
{
    public interface INode
    {
        object Data { get; }
    }
}
