using System.Xml.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Query
{
    public enum ReportLayout
    {
        /// <summary>
        /// The layout used when a report is written out.
        /// </summary>
        Tabular, Compact, Sparklines
    }
}
