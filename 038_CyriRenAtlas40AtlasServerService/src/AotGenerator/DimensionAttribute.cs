/*
 * Plain holder of four settable string values, visible only inside this assembly, with no logic of
 * its own.
 */
namespace CyriRen.Atlas40.AtlasServerServiceLibrary.AotGenerator
{
    class DimensionAttribute{
        internal string RecId { get; set; }
        internal string Name { get; set; }
        internal string ViewName { get; set; }
        internal string BackingEntityType { get; set; }        
    }
}
