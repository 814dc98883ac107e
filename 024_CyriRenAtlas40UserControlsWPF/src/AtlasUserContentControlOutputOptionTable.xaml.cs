using CyriRen.Atlas40.UserControlsWPF.ContentControl.ColumnFormula.View;
using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public partial class AtlasUserContentControlOutputOptionTable : IColumnFormulaViewHost
    {
        private readonly ColumnFormulaView _columnFormula;

        public AtlasUserContentControlOutputOptionTable(AtlasUserControlBase host)
        {
            _host = host;
            ContentType = AtlasContentControlType.OutputOption;
            InitializeComponent();
            // Set after InitializeComponent so content loaded from the XAML cannot replace the
            // formula view.
            Content = _columnFormula = new ColumnFormulaView(_host.DataConnectionSelected);
            _columnFormula.Host = this;
            // Query changes pass both ways: this control's events are wired to the view model's
            // handlers.
            QueryUpdated += _columnFormula.ViewModel.QueryUpdated;
            UpdateQuery += _columnFormula.ViewModel.UpdateQuery;

        }

        public void ShowFieldSelector(System.Action<System.Collections.Generic.List<CyriRen.Atlas40.AtlasCommon.Type.DataSource>, System.Collections.Generic.List<CyriRen.Atlas40.AtlasCommon.Type.FieldOutputField>> callback, string connectionName, System.Collections.Generic.List<CyriRen.Atlas40.AtlasCommon.Type.DataSource> dataSources, System.Collections.Generic.List<CyriRen.Atlas40.AtlasCommon.Type.FieldOutputField> fields)
        {
            AddRemoveField form = new AddRemoveField(connectionName, _host, dataSources, fields);
            // The callback must be assigned before ShowDialog, which blocks until the dialog
            // closes.
            form.FieldsChanged = callback;
            form.ShowDialog();
        }

        public AtlasCommon.Client.DataConnection GetDataConnection()
        {
            // Returns null while the selected connection is invalid, so callers must handle null.
            if (_host.DataConnectionValid == false)
            {
                return null;
            }
            else
            {
                return _host.DataConnectionSelected;
            }
        }
    }
}
