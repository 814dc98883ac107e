/*
 * Exposes a tab's title together with its validation state.
 */
namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public interface IInspectorTabValidation
    {
        string Title { get; }
        InspectorValidation Validation { get; }
    }
}
