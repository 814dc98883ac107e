namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// A set of query properties edited beside the query (the query's own, or its report or
    /// matrix layout options).
    /// </summary>
    public interface IQueryProperties
    {
    }
}
