/*
 * Enumerates the calculation kinds available in the Query wizard namespace.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public enum CalculationType
    {
        Calculation,
        Managed,
        RunningBalance,
        Percentage,
        Ranking
    }
}
