namespace BatchTaskDesigner
{
    /// <summary>
    /// A tree node the user can tick.
    /// </summary>
    public interface ICheckable
    {
        bool IsChecked { get; set; }
    }
}
