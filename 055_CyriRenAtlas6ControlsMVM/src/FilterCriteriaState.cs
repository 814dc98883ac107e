/*
 * The severity of a filter criterion. The default value is Normal.
 */
namespace CyriRen.Atlas6.Controls.MVM
{
    public enum FilterCriteriaState
    {
        Normal,
        Warning,
        Error
    }
}
