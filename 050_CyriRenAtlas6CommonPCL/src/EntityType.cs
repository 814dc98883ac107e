/*
 * Kinds of dictionary entity: table, enum, extended data type or view.
 */
using System;

namespace CyriRen.Atlas6.Common.PCL
{
    public enum EntityType
    {
        Table, Enum, ExtendedDataType, View
    }
}
