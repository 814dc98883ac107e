namespace CyriRen.Atlas40.UserControlsWPF
{
    /// <summary>
    /// The Office colour themes, as ClientUtility.OfficeTheme() returns them.
    /// </summary>
    public static class OfficeTheme
    {
        public const int Blue = 1;
        public const int Silver = 2;
        public const int Dark = 3;
    }
}
