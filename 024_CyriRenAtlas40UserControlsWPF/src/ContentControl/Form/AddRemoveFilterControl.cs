/*
 * Specialises the add/remove field control for filters. Its constructors forward their arguments
 * unchanged to AddRemoveFieldControl. Its only behaviour of its own is UpdateDataSource, which
 * records the chosen item's field among the range fields of that item's data source.
 */
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.UserControlsWPF.Common;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class AddRemoveFilterControl : AddRemoveFieldControl
    {
        public AddRemoveFilterControl(ClientServiceResilientProxy client, DataSource dataSource) : base(client, dataSource)
        {
        }

        public AddRemoveFilterControl(ClientServiceResilientProxy client, DataSource dataSource, ReportTreeViewItem reportDetailNode, bool isShowFieldGroups) : base(client, dataSource, reportDetailNode, isShowFieldGroups)
        {
        }

        public AddRemoveFilterControl(ClientServiceResilientProxy client, DataSource dataSource, ReportTreeViewItem reportDetailNode, bool isShowFieldGroups, bool isFilter) : base(client, dataSource, reportDetailNode, isShowFieldGroups, isFilter)
        {
        }

        public AddRemoveFilterControl(ClientServiceResilientProxy client, DataSource dataSource, ReportTreeViewItem reportDetailNode, List<string> acceptedTypes, bool isShowFieldGroups) : base(client, dataSource, reportDetailNode, acceptedTypes, isShowFieldGroups)
        {
        }

        protected override void UpdateDataSource(ReportTreeViewItem item)
        {

            // Only the first field of the report column is used, so the column must hold at least
            // one field.
            var field = item.ReportColumn.Fields[0];

            // Checking by the field's Key keeps one range entry per field. Choosing the same field
            // again leaves the existing entry and its attributes untouched.
            if (!item.Ds.RangeFields.ContainsKey(field.Key))
            {
                // The new range field takes the source field's name and copies the source's Type
                // and Label into its attributes.
                var rangeField = new FieldString(null, item.Ds, field.Name);
                rangeField.Attributes["Type"] = field.Type;
                rangeField.Attributes["Label"] = field.Label;
                item.Ds.RangeFields.Add(field.Key, rangeField);
            }
        }
    }
}
