/*
 * Pairs one output field with its numeric balance; these values fill BalanceCalculation's Balance
 * list, whose first entry is the primary field.
 */
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl
{
    public class BalanceValue
    {
        public BalanceValue(FieldOutputField field, double balance)
        {
            Field = field;
            Balance = balance;
        }

        public FieldOutputField Field { get; set; }

        public double Balance { get; set; }
    }
}
