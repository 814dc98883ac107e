namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// Property names read from a relation node of an extended data type; parsed by name, so member
    /// names must match the AOT property keys exactly.
    /// </summary>
    public enum AotRelationProperties
    {
        Table,
        RelatedField,
        Value
    }
}
