/*
 * Properties of a table relation: its table, related field and value.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum RelationProperties
    {
        Table, RelatedField, Value
    }
}
