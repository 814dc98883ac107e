/*
 * Abstract page layout. The KnownType attributes let a Layout member hold a Canvas or a Dashboard,
 * and GetContents gathers the content each one arranges.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [KnownType(typeof(Canvas))]
    [KnownType(typeof(Dashboard))]
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public abstract class LayoutBase
    {
        public abstract IList<ContentBase> GetContents();
    }
}
