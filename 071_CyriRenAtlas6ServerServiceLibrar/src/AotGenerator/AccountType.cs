namespace CyriRen.Atlas6.ServerServiceLibrary.AX.AotGenerator
{
    /// <summary>
    /// Account type of a journal line (the AX enum LedgerJournalACType); Dimension compares the
    /// line's numeric account type with it.
    /// </summary>
    public enum AccountType
    {
        Ledger = 0
    }
}
