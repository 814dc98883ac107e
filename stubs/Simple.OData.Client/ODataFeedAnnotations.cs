// Stand-in for Simple.OData.Client's ODataFeedAnnotations: feed-level annotations of the last page read.
using System;

namespace Simple.OData.Client
{
    public class ODataFeedAnnotations
    {
        /// <summary>@odata.nextLink of the last page read, or null on the last page.</summary>
        public Uri NextPageLink { get; internal set; }
    }
}
