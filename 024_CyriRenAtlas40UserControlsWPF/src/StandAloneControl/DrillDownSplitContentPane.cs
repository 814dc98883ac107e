/*
 * An Infragistics dock ContentPane that records the DrillDownViewer pane type given to its
 * constructor.
 */
using System.Windows;
using Infragistics.Windows.DockManager;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class DrillDownSplitContentPane : ContentPane
    {

        public DrillDownViewer.DrillDownPaneTypes PaneType { get; set; } 

        public DrillDownSplitContentPane(DrillDownViewer.DrillDownPaneTypes paneType)
        {
            PaneType = paneType;
        }


        
    }
}
