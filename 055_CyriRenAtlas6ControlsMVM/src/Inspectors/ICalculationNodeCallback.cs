/*
 * Lets a calculation node ask its host to remove or edit it, and reach the controller.
 */
namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public interface ICalculationNodeCallback
    {
        void RemoveField(CalculationNode calculationNode);
        void OnEditCalculatedField(CalculationNode calculationNode);
        IAtlasController Atlas { get; }
    }
}
