/*
 * Rebuilds the properties grid when the properties explorer's display type changes. On each
 * message it detaches the grid's data source and swaps the first field layout for one looked up by
 * key in the control's resources. It then binds the grid to the matching property of the locator's
 * PropertiesExplorerViewModel. The None case and any unknown value fall back to a blank layout
 * with no data source. Every branch removes index 0 from FieldLayouts, so the grid must already
 * hold at least one layout before the first message arrives, or RemoveAt throws.
 */
namespace CyriRen.Atlas.DBDesigner.View
{
    using MVM;
    using static MVM.Constants;
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for PropertiesExplorer.xaml
    /// </summary>
    public partial class PropertiesExplorer : UserControl
    {
        public PropertiesExplorer()
        {
            this.InitializeComponent();

            // The payload selects both the resource layout key and the view model property; adding
            // a new display type means adding a case with its own layout resource.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MVM.ViewModel.PropertiesExplorerType>(this, MVM.Constants.MessageToken.PropertiesExplorerDisplayTypeChanged, displayType =>
            {
                switch (displayType)
                {
                    case MVM.ViewModel.PropertiesExplorerType.EntityDefinitionViewModel:
                        // The data source is cleared before the layout is replaced, so the swap
                        // happens with no records bound to the grid.
                        this.PropertiesDataGrid.DataSource = null;
                        this.PropertiesDataGrid.FieldLayouts.RemoveAt(0);
                        // A missing resource key yields null here, because the indexer result is
                        // only cast and not checked.
                        this.PropertiesDataGrid.FieldLayouts.Add((Infragistics.Windows.DataPresenter.FieldLayout)this.Resources["EntDefFieldLayout"]);
                        // The view model property is cast to IEnumerable; a non-null value that
                        // does not implement it throws InvalidCastException at runtime.
                        this.PropertiesDataGrid.DataSource = (System.Collections.IEnumerable)MVM.ViewModel.ViewModelLocator.PropertiesExplorerViewModelStatic.EntDefViewModel;
                        break;
                    case MVM.ViewModel.PropertiesExplorerType.FieldViewModel:
                        this.PropertiesDataGrid.DataSource = null;
                        this.PropertiesDataGrid.FieldLayouts.RemoveAt(0);
                        this.PropertiesDataGrid.FieldLayouts.Add((Infragistics.Windows.DataPresenter.FieldLayout)this.Resources["FieldFieldLayout"]);
                        this.PropertiesDataGrid.DataSource = (System.Collections.IEnumerable)MVM.ViewModel.ViewModelLocator.PropertiesExplorerViewModelStatic.FieldViewModel;
                        break;
                    case MVM.ViewModel.PropertiesExplorerType.EnumDefinitionViewModel:
                        this.PropertiesDataGrid.DataSource = null;
                        this.PropertiesDataGrid.FieldLayouts.RemoveAt(0);
                        this.PropertiesDataGrid.FieldLayouts.Add((Infragistics.Windows.DataPresenter.FieldLayout)this.Resources["EnumDefFieldLayout"]);
                        this.PropertiesDataGrid.DataSource = (System.Collections.IEnumerable)MVM.ViewModel.ViewModelLocator.PropertiesExplorerViewModelStatic.EnumDefViewModel;
                        break;
                    case MVM.ViewModel.PropertiesExplorerType.EnumValueViewModel:
                        this.PropertiesDataGrid.DataSource = null;
                        this.PropertiesDataGrid.FieldLayouts.RemoveAt(0);
                        this.PropertiesDataGrid.FieldLayouts.Add((Infragistics.Windows.DataPresenter.FieldLayout)this.Resources["EnumValueFieldLayout"]);
                        this.PropertiesDataGrid.DataSource = (System.Collections.IEnumerable)MVM.ViewModel.ViewModelLocator.PropertiesExplorerViewModelStatic.EnumValueViewModel;
                        break;
                    case MVM.ViewModel.PropertiesExplorerType.EntityRelationshipViewModel:
                        this.PropertiesDataGrid.DataSource = null;
                        this.PropertiesDataGrid.FieldLayouts.RemoveAt(0);
                        this.PropertiesDataGrid.FieldLayouts.Add((Infragistics.Windows.DataPresenter.FieldLayout)this.Resources["EntityRelationshipFieldLayout"]);
                        this.PropertiesDataGrid.DataSource = (System.Collections.IEnumerable)MVM.ViewModel.ViewModelLocator.PropertiesExplorerViewModelStatic.EntityRelationshipViewModel;
                        break;
                    case MVM.ViewModel.PropertiesExplorerType.InheritedTypeViewModel:
                        this.PropertiesDataGrid.DataSource = null;
                        this.PropertiesDataGrid.FieldLayouts.RemoveAt(0);
                        this.PropertiesDataGrid.FieldLayouts.Add((Infragistics.Windows.DataPresenter.FieldLayout)this.Resources["InheritedTypeFieldLayout"]);
                        this.PropertiesDataGrid.DataSource = (System.Collections.IEnumerable)MVM.ViewModel.ViewModelLocator.PropertiesExplorerViewModelStatic.InheritedTypeViewModel;
                        break;
                    case MVM.ViewModel.PropertiesExplorerType.None:
                    default:
                        // The blank layout is installed, but no new data source is set, so the
                        // grid stays empty until another display type arrives.
                        this.PropertiesDataGrid.DataSource = null;
                        this.PropertiesDataGrid.FieldLayouts.RemoveAt(0);
                        this.PropertiesDataGrid.FieldLayouts.Add((Infragistics.Windows.DataPresenter.FieldLayout)this.Resources["BlankFieldLayout"]);
                        break;
                }

                // Forces a layout pass at once, so the new field layout is measured and arranged
                // before control returns to the messenger.
                this.PropertiesDataGrid.UpdateLayout();
            });
        }
    }
}
