/*
 * Turns the formula designer into a lookup designer by swapping its output option page for a
 * formula-design variant, then shows the XAML main grid and marks queries as ReportList.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Word = Microsoft.Office.Interop.Word;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.UserControl.Commands;
using System.Data.SqlClient;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using Infragistics.Windows.DockManager;
using System.Diagnostics;
using Microsoft.Win32;
using DevComponents.WpfRibbon;
using System.Diagnostics.Eventing.Reader;

namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// Interaction logic for AtlasUserControlLookupDesign.xaml
    /// </summary>
    public partial class AtlasUserControlLookupDesign : AtlasUserControlBaseDesignFormula
    {
        private AtlasUserContentControlOutputOptionFormulaDesign ooFD;

        #region Constructors
        public AtlasUserControlLookupDesign(AIState aiState)
            : base(aiState)
        {
            try
            {
                InitializeComponent();

                // The new page reuses the existing page's panel, so it takes the old page's place
                // in the layout.
                ooFD = new AtlasUserContentControlOutputOptionFormulaDesign(this)
                {
                    IPanel = DesignControl[AtlasContentControlType.OutputOption].IPanel
                };

                // Replacing the dictionary entry means BuildQuery and the event fan-out now reach
                // the new page. NavigationPaneSet then shows it in the pane in place of the old
                // one.
                DesignControl[AtlasContentControlType.OutputOption] = ooFD;
                DesignControl[AtlasContentControlType.OutputOption].Title = AtlasLabelResource.GetLabel("@LBL162");
                NavigationPaneSet(DesignControl[AtlasContentControlType.OutputOption]);

                this.Content = MainGrid;

                // Set last, overriding any type set earlier; BuildQuery stamps this type on each
                // query.
                QueryType = QueryType.ReportList;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.StackTrace);
            }
        }
        #endregion
    }

}
