/*
 * A layout made of panes. The content sits in DashboardPanes, the arrangement is kept as a string,
 * and GetContents collects the content of each pane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class Dashboard : LayoutBase
    {
        [DataMember]
        public IList<DashboardPane> DashboardPanes { get; set; }

        [DataMember]
        public string DashboardLayout { get; set; }

        public override IList<ContentBase> GetContents()
        {
            // DashboardPanes is not created on demand, so a null list makes Select throw
            // ArgumentNullException. Panes whose Content is null are skipped.
            return DashboardPanes.Select(pane => pane.Content).OfType<ContentBase>().ToList();
        }

        /// <summary>
        /// Returns a new GUID in its default hyphenated form: 32 hex digits in groups of
        /// 8-4-4-4-12, 36 characters in all.
        /// </summary>
        public static string NewPaneId()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
