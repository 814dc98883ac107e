/*
 * Declares host services for the field selector: Atlas, popups, and moving on through OnNext.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector
{
    public interface IFieldSelectorCallback
    {
        IAtlasController Atlas { get; }
        void ShowPopup(ShowDialogParameter parameter);
        void OnNext();
    }
}
