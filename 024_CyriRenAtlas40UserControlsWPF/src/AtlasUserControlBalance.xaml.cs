/*
 * Sets up the balance-query design control: it loads its markup, replaces the output-option entry
 * with a balance output control, shows that in the navigation pane and sets QueryType to Balance.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Atlas User Control for BalanceQuery
    /// </summary>

    public partial class AtlasUserControlBalance : AtlasUserControlBaseDesignFormula
    {
        /// <summary>
        /// Constructor for Balance User Control
        /// </summary>
        /// <param name="aiState">State passed to the base control</param>
        public AtlasUserControlBalance(AIState aiState)
            : base(aiState)
        {
            this.InitializeComponent();

            #region Update Output and set it default
            AtlasUserContentControlOutputOptionBalance outputOptionBalance = new AtlasUserContentControlOutputOptionBalance(this);
            // Reuses the existing entry's panel, so it must be read before that entry is replaced
            // on the next line.
            outputOptionBalance.IPanel = this.DesignControl[AtlasContentControlType.OutputOption].IPanel;
            this.DesignControl[AtlasContentControlType.OutputOption] = outputOptionBalance;

            // Runs after the swap so both calls act on the new balance output control.
            this.NavigationPaneSet(this.DesignControl[AtlasContentControlType.OutputOption]);
            this.DesignControl[AtlasContentControlType.OutputOption].DisplayHostQueryType();
            #endregion Update Output and set it default

            this.Content = this.MainGrid;
            this.QueryType = QueryType.Balance;
        }
    }
}
