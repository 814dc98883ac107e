/*
 * Comparison kinds a filter criterion can apply, from equality and ranges to Like.
 */
namespace CyriRen.Atlas6.CacheManager
{
    public enum CompareOperation
    {
        Equals = 0,
        GreaterThan = 1,
        GreaterThanEqual = 2,
        LessThan = 3,
        LessThanEqual = 4,
        Between = 5,
        Like = 6
    }
}
