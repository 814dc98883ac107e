/*
 * Four named row states with default values 0 through 3, Data first.
 */
namespace CyriRen.Atlas6.AddIn.PowerPoint
{
    public enum RowStateEnum
    {
        Data, Empty, Total, NoData
    }
}
