/*
 * Builds the cache top-N formula design screen from the shared design-formula base. It replaces
 * the base's output-option content control with a cache-top-N one and registers it with the
 * navigation pane.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;

using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.UserInterface;

using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserControlCacheTopNFormula.xaml
    /// </summary>
    public partial class AtlasUserControlCacheTopNFormula : AtlasUserControlBaseDesignFormula
    {
        AtlasUserContentControlCacheTopNFormula ctnf = null;

        public AtlasUserControlCacheTopNFormula(AIState aiState)
            : base(aiState)
        {
            InitializeComponent();

            this.ctnf = new AtlasUserContentControlCacheTopNFormula(this);
            // The new control takes over the panel of the control it replaces. This line must run
            // before the next line overwrites that dictionary entry, or the old panel can no
            // longer be read.
            this.ctnf.IPanel = this.DesignControl[AtlasContentControlType.OutputOption].IPanel;
            this.DesignControl[AtlasContentControlType.OutputOption] = this.ctnf;

            this.NavigationPaneSet(this.DesignControl[AtlasContentControlType.OutputOption]);

            this.Content = this.MainGrid;

            // Sets the query type last, once the content tree is in place.
            this.QueryType = QueryType.CacheTopN;
        }
    }
}
