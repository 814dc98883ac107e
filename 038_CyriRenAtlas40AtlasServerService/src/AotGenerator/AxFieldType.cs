namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    /// <summary>
    /// AX base types by their X++ type id (Types::...); the names are those of
    /// ServerUtility.DataTypeIdToName and are written into a field's "Type" attribute.
    /// </summary>
    public enum AxFieldType
    {
        String = 0,
        Integer = 1,
        Real = 2,
        Date = 3,
        Enum = 4,
        RString = 5,
        DateTime = 6,
        Container = 7,
        VarString = 8,
        Record = 9,
        Class = 10,
        UserType = 11,
        AnyType = 12,
        BLOB = 13,
        Guid = 15,
        Int64 = 16,
        Time = 17,
        VarArg = 18
    }
}
