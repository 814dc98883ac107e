/*
 * Declares host services for the table selector: Atlas and popup display.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector
{
    public interface ITableSelectorCallback
    {
        IAtlasController Atlas { get; }
        void ShowPopup(ShowDialogParameter parameter);
    }
}
