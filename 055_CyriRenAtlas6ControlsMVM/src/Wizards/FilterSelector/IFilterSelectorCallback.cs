/*
 * Declares host services for the filter selector: Atlas and popup display.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.FilterSelector
{
    public interface IFilterSelectorCallback
    {
        IAtlasController Atlas { get; }
        void ShowPopup(ShowDialogParameter parameter);
}
}
