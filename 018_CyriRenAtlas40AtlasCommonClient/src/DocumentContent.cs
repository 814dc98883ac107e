/*
 * Plain holder pairing a named document location and selection address with its associated query.
 */
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasCommonClient
{
    public class DocumentContent
    {

        public string Name { get; set; }
        public string Location { get; set; }
        public string SelectAddress { get; set; }
        public Query Query { get; set; }
    }   
}
