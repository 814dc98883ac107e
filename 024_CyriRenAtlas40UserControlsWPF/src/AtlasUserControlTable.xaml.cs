/*
 * Builds the table variant of a formula design control: the constructor swaps the base class's
 * output-option entry for a table-specific one that reuses the existing panel, shows it in the
 * navigation pane, and sets the query type to Table.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using Ribbon = DevComponents.WpfRibbon.Ribbon;
using ButtonItem = DevComponents.WpfRibbon.ButtonItem;
using LabelItem = DevComponents.WpfRibbon.LabelItem;
using ContainerControl = DevComponents.WpfRibbon.ContainerControl;
using Infragistics.Windows.DockManager;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserControlTable.xaml
    /// </summary>
    public partial class AtlasUserControlTable : AtlasUserControlBaseDesignFormula
    {
        private AtlasUserContentControlOutputOptionTable oot;

        public AtlasUserControlTable(AIState aiState)
            : base(aiState)
        {
            InitializeComponent();

            oot = new AtlasUserContentControlOutputOptionTable(this);
            // The panel must be read from the current entry before the next line overwrites that
            // entry.
            oot.IPanel = DesignControl[AtlasContentControlType.OutputOption].IPanel;
            DesignControl[AtlasContentControlType.OutputOption] = (IAtlasUserContentControl)oot;

            // Reads the entry after the swap, so the navigation pane gets the table output options
            // rather than the base ones.
            NavigationPaneSet(DesignControl[AtlasContentControlType.OutputOption]);

            this.Content = MainGrid;

            QueryType = QueryType.Table;

        }
    }
}
