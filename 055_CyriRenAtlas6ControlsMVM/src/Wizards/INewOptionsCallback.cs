/*
 * Declares the options host contract: it exposes the current title and NewObjectType, and receives
 * the chosen pair through OnApply.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards
{
    public enum WizardState
    {
        New,
        Merge
    }
    
    public interface INewOptionsCallback
    {
        IAtlasController Atlas { get; }
        string Title { get; }
        NewObjectType NewType { get; }

        void OnApply(string title, NewObjectType newType);
    }
}
