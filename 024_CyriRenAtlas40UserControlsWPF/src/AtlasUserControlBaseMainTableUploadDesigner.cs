/*
 * Hosts the upload designer, where three content controls (data source, range filter and upload
 * design) become navigation panes and the upload mode decides whether the filter pane is shown.
 * The constructor captures the three panes by position right after adding them. ChangeUploadMode
 * then adjusts the pane list, renumbers each pane's IPanel, retitles the upload control and
 * records the mode in QueryType. Saved-query and data-source events raised by the data source
 * control are routed to handlers in the base design class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Schema;
using DevComponents.WpfRibbon;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.ContentControl;
using CyriRen.Atlas40.UserControlsWPF.StandAloneControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class AtlasUserControlBaseMainTableUploadDesigner : AtlasUserControlBaseDesign, IUploadUserControl, IUploadSaveTemplate
    {
        private AtlasUserContentControlDataSource _dataSourceControl;
        private AtlasUserContentControlRangeField _rangeFilterControl;
        private AtlasUserContentControlDataUploadDesigner _dataUploadControl;

        /// <summary>
        /// Kept as fields so the filter pane can be removed and reinserted later without being
        /// rebuilt.
        /// </summary>
        private PaneItem _dataSourcePane;
        private PaneItem _filterPane;
        private PaneItem _uploadPane;

        public AtlasUserControlBaseMainTableUploadDesigner(AIState aiState, QueryType uploadQueryType)
            : base(aiState)
        {
            QueryType = uploadQueryType;
            
            _dataSourceControl = new AtlasUserContentControlDataSource(this);
            _rangeFilterControl = new AtlasUserContentControlRangeField(this, true);
            _dataUploadControl = new AtlasUserContentControlDataUploadDesigner(this, new UploadDesignModel(Client));

            
            _dataSourceControl.LoadSavedQuery += new AtlasUserContentControlSavedQueryLoadSavedQuery(AtlasUserControlBaseDesign_LoadSavedQuery);
            _dataSourceControl.LoadDataSource += new AtlasUserContentControlDataSourceLoadDataSource(AtlasUserControlBaseDesign_LoadDataSource);

            DesignControl.Add(AtlasContentControlType.DataSource, _dataSourceControl);
            DesignControl.Add(AtlasContentControlType.RangeField, _rangeFilterControl);
            DesignControl.Add(AtlasContentControlType.DataUpload, _dataUploadControl);
            ContentControlAdd(DesignControl);
            
           // Indexes 0 to 2 follow the order of the DesignControl additions above. They are read
           // before ChangeUploadMode because that call can remove the filter pane and shift
           // positions.
           _dataSourcePane = NavigationPaneGet(0);
           _filterPane = NavigationPaneGet(1);           
           _uploadPane = NavigationPaneGet(2);

           ChangeUploadMode(QueryType);
        }



        public void ChangeUploadMode(QueryType uploadQueryType)
        {
            // The icon is looked up by the enum name of the mode, in the 16-pixel blue set.
            NavigationPaneHelper.SetIcon(_uploadPane, ClientUtility.ImageStringGet(uploadQueryType.ToString(), ClientUtility.ImageSize._16, ClientUtility.ImageType.Blue));
      
            // Modes other than the three listed only change the icon, the pane numbering, the
            // title and QueryType.
            switch (uploadQueryType)
            {
                case QueryType.UploadSimple:
                    // The selection is captured before removal, because removing a selected filter
                    // pane can leave nothing selected, and in that case the upload pane is
                    // selected instead.
                    bool isFilterSelected = NavigationPane.SelectedItem == _filterPane;
                    NavigationPane.Items.Remove(_filterPane);
                    if ( isFilterSelected && NavigationPane.SelectedItem == null)
                    {
                        NavigationPane.SelectedItem = _uploadPane;
                    }
                    break;
                case QueryType.UploadSQL:
                case QueryType.UploadSAS:
                    // The filter pane is reinserted at index 1, between data source and upload,
                    // only when panes exist and the filter is absent, so repeated calls never add
                    // it twice.
                    if ( NavigationPane.Items.Count != 0 && !NavigationPane.Items.Contains(_filterPane))
                    {
                        NavigationPane.Items.Insert(1, _filterPane);
                    }
                    break;
            }

            //--force refresh of the panel IPanel
            for (int i = 0; i < NavigationPane.Items.Count; i++)
            {
                // Each pane's IPanel is reset to its current position. For example, after
                // UploadSimple removes the filter, the upload pane moves from 2 to 1. Null panes
                // are skipped.
                PaneItem pane = NavigationPaneGet(i);
                if (pane != null)
                {                    
                    ((IAtlasUserContentControl)pane.Content).IPanel = i;
                }
            }
            if (_dataUploadControl != null)
            {
                _dataUploadControl.Title = ClientHelper.GetQueryTypeLabel(uploadQueryType);
            }

            // QueryType is updated last, once the panes already reflect the new mode.
            QueryType = uploadQueryType;
        }

        #region IUploadSaveTemplate Members

        public CtpAotButtonClick SaveInDocumentTemplate { get; set; }

        #endregion
    }
}
