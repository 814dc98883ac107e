/*
 * Chart content holding its chart data and a ChartStyle.
 */
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class ChartContent : ContentBase
    {
        [DataMember]
        public ChartContentData Data { get; set; }
        [DataMember]
        public ChartStyle ChartStyle { get; set; }

        /// <summary>
        /// Swaps in a fresh, empty ChartContentData rather than null, so Data stays non-null and
        /// ChartStyle is kept.
        /// </summary>
        public override void ClearData()
        {
            Data = new ChartContentData();
        }
    }
}
