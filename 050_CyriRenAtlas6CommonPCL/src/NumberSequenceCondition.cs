/*
 * Conditions for drawing a number sequence: with balance, once only, every line, or always.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public enum NumberSequenceCondition
    {
        InConnectionWithBalance,
        OnceOnly,
        EveryLine,
        // Used by CyriRen.Atlas6.Controls.MVM (055) wizards.
        AlwaysUse
    }
}
