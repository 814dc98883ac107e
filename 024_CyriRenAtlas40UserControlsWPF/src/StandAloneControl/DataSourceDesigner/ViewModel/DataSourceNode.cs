/*
 * Root tree node for one data source; it holds the DataSourceEntry and exposes its Name for
 * binding, while child nodes are added through the NodeViewModel base.
 */
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommonClient;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl.DataSourceDesigner.ViewModel
{
    public class DataSourceNode: NodeViewModel
    {
        private readonly DataSourceEntry _entry;

        public string DataSourceName
        {
            get
            {
                return _entry.Name;
            }
        }

        public DataSourceNode(DataSourceEntry entry)
        {
            _entry = entry;
        }
    }
}
