namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
    /// <summary>
    /// Progress of a run: the number of files done and the log of the last one.
    /// </summary>
    public class Status
    {
        public int Index { get; set; }

        public DocumentLogViewModel UpgradeLog { get; set; }
    }
}
