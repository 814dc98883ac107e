/*
 * Three report-design controls build on one another. The simple summary constructor loads the XAML
 * and puts a summary column-selection panel in the navigation pane. The cross-tab constructor runs
 * that constructor and then swaps in a cross-tab panel. The report constructor runs both and then
 * sets the query type from its argument. Base constructors run first, so the query type assigned
 * last is the one that remains.
 */
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Exceptions;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.ReportOutput;
namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserControlSimpleSummary.xaml
    /// </summary>
    public partial class AtlasUserControlSimpleSummary : AtlasUserControlBaseDesignReport
    {
        public AtlasUserControlSimpleSummary(AIState aiState)
            : base(aiState)
        {
            InitializeComponent();
            this.Content = this.MainGrid;
            // The new panel takes the IPanel of the panel it replaces in this slot, so the panel
            // that already occupies the ColumnSelection slot is needed at this point.
            this.DesignControl[AtlasContentControlType.ColumnSelection] =
                new AtlasUserContentControlSummaryColumnSelection(this) { IPanel = this.DesignControl[AtlasContentControlType.ColumnSelection].IPanel };
            // The pane is set after the replacement so that it shows the new panel.
            this.NavigationPaneSet(this.DesignControl[AtlasContentControlType.ColumnSelection]);
            this.QueryType = AtlasCommon.QueryType.SimpleSummary;
        }
    }

    public class AtlasUserControlCrossTab : AtlasUserControlSimpleSummary
    {
        public AtlasUserControlCrossTab(AIState aiState)
            : base(aiState)
        {
            // This replaces the summary panel that the base constructor has just installed and
            // shown.
            this.DesignControl[AtlasContentControlType.ColumnSelection] = 
                new AtlasUserContentControlCrossTabColumnSelection(this) { IPanel = this.DesignControl[AtlasContentControlType.ColumnSelection].IPanel };
            this.NavigationPaneSet(this.DesignControl[AtlasContentControlType.ColumnSelection]);
            this.QueryType = AtlasCommon.QueryType.CrossTab;
        }
    }

    public class AtlasUserControlReport : AtlasUserControlCrossTab
    {
        public AtlasUserControlReport(AIState aiState, QueryType queryType)
            : base(aiState)
        {
            // This overwrites the CrossTab value set by the base constructor, but the cross-tab
            // column-selection panel stays in place.
            this.QueryType = queryType;
        }
    }
}
