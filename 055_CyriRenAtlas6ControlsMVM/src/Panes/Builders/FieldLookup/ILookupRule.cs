using System.Data;

namespace CyriRen.Atlas6.Controls.MVM.Panes.Builders.FieldLookup
{
    /// <summary>
    /// Rules that apply to FieldLookupViewModel.
    /// </summary>
    public interface ILookupRule
    {
        /// <summary>
        /// Tells whether this rule applies to the given lookup context.
        /// </summary>
        bool IsApply(FieldLookupViewModel context);

        /// <summary>
        /// Runs the lookup and returns its results as a table.
        /// </summary>
        DataTable RunLookup(FieldLookupViewModel context);
    }
}
