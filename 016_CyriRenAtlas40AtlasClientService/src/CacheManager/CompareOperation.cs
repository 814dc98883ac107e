using System;
using CyriRen.Atlas40.AtlasCommon.AxType;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager
{
    /// <summary>
    /// Enum for compare operators used during filtering the cache
    /// </summary>
    public enum CompareOperation
    {
        /// <summary>
        /// Values count up from zero in this order, so inserting a member renumbers later ones.
        /// </summary>
        Equals,
        GreaterThan,
        GreaterThanEqual,
        LessThan,
        LessThanEqual,
        Between,
        Like
    }
}
