/*
 * Declares one notification carrying the OutputFieldNode whose selection changed.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.CalculationField
{
    public interface IOutputFieldNodeCallback
    {
        void OnSelectionChanged(OutputFieldNode field);
    }
}
