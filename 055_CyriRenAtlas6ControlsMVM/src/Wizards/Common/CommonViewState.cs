namespace CyriRen.Atlas6.Controls.MVM.Wizards.Common
{
    /// <summary>
    /// Tells whether a common wizard view shows its normal layout or search results.
    /// </summary>
    public enum CommonViewState
    {
        Normal,
        Search,
        // Used by CyriRen.Atlas6.Controls (054) ViewExt: a view being edited, or screened while it validates.
        Editing,
        Validating
    }
}
