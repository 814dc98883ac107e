namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// binary operators; Plus, Minus, Times and Divide are the same members under the names the
    /// SQL clause evaluator uses
    /// </summary>
    public enum Operation
    {
        Unknown,
        ADD,
        SUB,
        MUL,
        DIV,
        MOD,
        LT,
        LTE,
        GT,
        GTE,
        EQUAL,
        NOTEQUAL,
        Plus = ADD,
        Minus = SUB,
        Times = MUL,
        Divide = DIV
    }
}
