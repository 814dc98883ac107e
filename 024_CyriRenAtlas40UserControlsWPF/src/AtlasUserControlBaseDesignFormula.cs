/*
 * Sets up the formula designer with four pages: data source, range fields, output options and
 * snapshot. Loading a saved query or choosing a data source on the data source page is routed to
 * the base handlers, which update the other pages.
 */
using System.Windows;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.UserControlsWPF.UserControl.Commands;
using System.Windows.Controls;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlBaseDesignFormula : AtlasUserControlBaseDesign
    {
        #region Constructors
        public AtlasUserControlBaseDesignFormula(AIState aiState)
            : base(aiState)
        {
            // The add order sets both the navigation pane order and the indexes used by
            // SetActiveContentControlType.
            DesignControl.Add(AtlasContentControlType.DataSource, new AtlasUserContentControlDataSource(this));
            DesignControl.Add(AtlasContentControlType.RangeField, new AtlasUserContentControlRangeField(this));
            DesignControl.Add(AtlasContentControlType.OutputOption, new AtlasUserContentControlOutputOption(this));
            DesignControl.Add(AtlasContentControlType.Snapshot, new AtlasUserContentControlSnapshot(this));
            
            ContentControlAdd(DesignControl);
            // This runs on the page instance present at this point, so a subclass that later
            // replaces the OutputOption entry does not get this call on its replacement.
            DesignControl[AtlasContentControlType.OutputOption].DisplayHostQueryType();

            ((AtlasUserContentControlDataSource)DesignControl[AtlasContentControlType.DataSource]).LoadSavedQuery +=
                new AtlasUserContentControlSavedQueryLoadSavedQuery(AtlasUserControlBaseDesign_LoadSavedQuery);
            ((AtlasUserContentControlDataSource)DesignControl[AtlasContentControlType.DataSource]).LoadDataSource +=
    new AtlasUserContentControlDataSourceLoadDataSource(AtlasUserControlBaseDesign_LoadDataSource);
        }
        #endregion
    }

}
