/*
 * Seven virtual column editor modes, such as value, text, balance and rank.
 */
namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.Editor
{
    /// <summary>
    /// Editor Mode.
    /// </summary>
    public enum EditorMode
    {
        Value,
        Text,
        Link,
        Balance,
        Percentage,
        ManagedColumn,
        Rank
    }
}
