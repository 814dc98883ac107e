using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector
{
    /// <summary>
    /// The all-tables view of the data source pane, listing every table of the connection.
    /// </summary>
    public class AllTablesView : ViewModelBase
    {
        public AllTablesView(DataSourceBuilderViewModel owner)
        {
            Owner = owner;
            BindingSource = new List<TableNodeViewModel>();
        }

        public DataSourceBuilderViewModel Owner { get; private set; }

        public List<TableNodeViewModel> BindingSource { get; private set; }

        public void UpdateBindingSource()
        {
            BindingSource = new List<TableNodeViewModel>(Owner.AllEntities);
            RaisePropertyChanged(() => BindingSource);
        }
    }

    /// <summary>
    /// Shown in the data source pane while a table is looked up on the server.
    /// </summary>
    public class DataSourceBusyMode : ViewModelBase
    {
    }
}
