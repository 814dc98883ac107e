/*
 * Hosts a field selector view for a report detail node and turns its apply into the FieldsUpdated
 * event. The constructor snapshots the node's current children, builds either a filter or a report
 * selector, and hooks the view model's apply callback. On apply, the selected field view models
 * are matched against that snapshot to get tree items, which are raised together with the node.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.View;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.FieldSelector.ViewModel;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    /// <summary>
    /// The field selector of <see cref="AddRemoveField"/> as an embeddable control: the query editor pane
    /// shows it inline for its columns and its filters and applies through <see cref="ApplyChangesComand"/>.
    /// </summary>
    public class AddRemoveFieldControl : System.Windows.Controls.UserControl
    {
        private readonly ReportTreeViewItem _reportDetailNode;
        private readonly List<ReportTreeViewItem> _originalFields;
        public event FrmAddRemoveFieldApply FieldsUpdated;

        public AddRemoveFieldControl(string connectionName, ReportTreeViewItem reportDetailNode, bool isFilter)
        {
            _reportDetailNode = reportDetailNode;
            // Copied into a list here, so apply compares the selection with the children the node
            // had when the control was created.
            _originalFields = reportDetailNode.Items.Cast<ReportTreeViewItem>().ToList();
            var view = isFilter
                ? FieldSelectorView.CreateFilter(connectionName, reportDetailNode)
                : FieldSelectorView.CreateReport(connectionName, reportDetailNode);
            view.ViewModel.ApplyCallbackAction = OnApplyFieldChanges;
            ApplyChangesComand = view.ViewModel.ApplyChangesCommand;
            Content = view;
        }

        public RelayCommand ApplyChangesComand { get; private set; }

        private void OnApplyFieldChanges(List<FieldViewModel> selected, List<AtlasCommon.Type.DataSource> dataSources)
        {
            // With no subscriber the apply does nothing, and the data sources argument is never
            // passed on.
            if (null != FieldsUpdated)
                FieldsUpdated(AddRemoveField.SelectedTreeItems(selected, _originalFields), _reportDetailNode);
        }
    }
}
