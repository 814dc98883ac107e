/*
 * Declares the delegate that receives a NewDataSource, plus enums for the data source pane state
 * and the search-related view state.
 */
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector
{
    public delegate void DataSourceBuilderCallback(NewDataSource dataSource);

    public enum DataSourcePaneState
    {
        Normal,
        AllTables,
        SearchResult,
        Busy
    }

    public enum SearchRelatedViewState
    {
        None,
        Multiple,
        Server,
        Snippet
    }
}
