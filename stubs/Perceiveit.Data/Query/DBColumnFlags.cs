// Stand-in for Perceiveit.Data (DynamicSQL): column options of CREATE TABLE.
using System;

namespace Perceiveit.Data.Query
{
    [Flags]
    public enum DBColumnFlags
    {
        Nullable = 1,
        PrimaryKey = 2,
        NotNull = 4,
        // Used by part 078: the value is given later by the insert; no constraint is written for it.
        AutoinserValueDelayed = 8
    }
}
