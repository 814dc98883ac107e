/*
 * Hosts a drill-down grid in a dockable pane, giving access to the grid, a refresh call and the
 * active row's values. The constructor takes the pane header from the query and builds the grid
 * from that same query. GetSelectedRowValues reads the active record's underlying DataRow and maps
 * each query column to its value as text.
 */
using System.Collections.Generic;
using System.Data;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommonClient.WPF;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DockManager;
using System;
using Field = CyriRen.Atlas40.AtlasCommon.Type.Field;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    public class DrillDownContentPane : ContentPane
    {
        DrillDownGrid _drillDownGrid;
                
        public DrillDownQueryBase DrillDownQuery { get; set; }

        public DrillDownContentPane(DrillDownQueryBase drillDownQuery, EventHandler<RecordActivatedEventArgs> recordActivated)
        {
            DrillDownQuery = drillDownQuery;
            Header = drillDownQuery.Header;
            _drillDownGrid = new DrillDownGrid(DrillDownQuery, recordActivated);
            Content = _drillDownGrid;
            // Only EDTDrillDownQuery panes can be closed by the user.
            AllowClose = drillDownQuery is EDTDrillDownQuery;
        }

        public XamDataGridEx GetDrillDownGrid()
        {
            return _drillDownGrid.xdgDrillDownGrid;
        }

        public void UpdateGrid()
        {
            _drillDownGrid.UpdateGrid();
        }

        public Dictionary<string, string> GetSelectedRowValues()
        {
            Dictionary<string, string> selectedRowValues = new Dictionary<string, string>();
            // Requires an active record; with none, rec is null and the next line throws.
            DataRecord rec = (DataRecord)GetDrillDownGrid().ActiveRecord;
            DataRow row = ((System.Data.DataRowView)rec.DataItem).Row;
            foreach (Column column in DrillDownQuery.Query.Columns)
            {
                // Only each column's first field key is read. A column named "Name" with key
                // "NAME" yields "Name" mapped to row["NAME"] as text. A repeated name overwrites
                // the earlier entry.
                selectedRowValues[column.Name] = row[((Field)column.Fields[0]).Key].ToString();
            }
            return selectedRowValues;
        }
    }
}
