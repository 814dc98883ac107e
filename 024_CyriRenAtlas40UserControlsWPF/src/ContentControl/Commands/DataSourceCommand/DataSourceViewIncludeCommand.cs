/*
 * Decides which "include" menu items on the data source model are enabled, and when one is chosen,
 * maps it to a query type and hands both to the model. The enable step compares the command
 * parameter with the model's include menu items and checks the model's current query type. An item
 * that matches the type already in use stays disabled. Execution repeats the same
 * menu-item-to-type mapping.
 */
using CyriRen.Atlas40.AtlasCommon.UserInterface;
using System.Windows.Input;
using CyriRen.Atlas40.AtlasCommon;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Commands.DataSourceCommand
{
    public class DataSourceViewIncludeCommand : CommandModel
    {
        public DataSourceViewIncludeCommand(string text) : base(text)
        {
        }

        public override void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            // Starts as false, so a parameter that none of the checks below matches leaves the
            // item disabled.
            bool Menu_Enabled = false;
            if (model != null && model.DataConnectionValid)
            {
                // Only the four multidimensional types, with a valid connection, reach this
                // branch. It disables the item for the type already in use: for
                // Multidimensional_CrossTab, the pivot table item is enabled and the cross tab
                // item is not.
                if(model.QueryType == QueryType.Multidimensional_CrossTab || 
                    model.QueryType == QueryType.Multidimensional_PivotTable ||
                    model.QueryType == QueryType.Multidimensional_Summary ||
                    model.QueryType == QueryType.Multidimensional_List)
                {
                    if (e.Parameter == model.miView_IncludeCrossTab)
                    {
                        Menu_Enabled = model.QueryType != QueryType.Multidimensional_CrossTab;
                    }
                    else if (e.Parameter == model.miView_IncludePivotTable)
                    {
                        Menu_Enabled = model.QueryType != QueryType.Multidimensional_PivotTable;
                    }
                    else if (e.Parameter == model.miView_IncludeSummary)
                    {
                        Menu_Enabled = model.QueryType != QueryType.Multidimensional_Summary;
                    }
                    else if (e.Parameter == model.miView_IncludeList)
                    {
                        Menu_Enabled = model.QueryType != QueryType.Multidimensional_List;
                    }
                }
            }
            // This check and the Membership one below run whatever the connection state. Because
            // the type here is never Summary or List, both comparisons yield true, so the Summary
            // and List items become enabled.
            if (model.QueryType == QueryType.Sql_Sql  || model.QueryType == QueryType.Xml_Command)
            {
                if (e.Parameter == model.miView_IncludeSummary)
                {
                    Menu_Enabled = model.QueryType != QueryType.Multidimensional_Summary;
                }
                else if (e.Parameter == model.miView_IncludeList)
                {
                    Menu_Enabled = model.QueryType != QueryType.Multidimensional_List;
                }
            }
            if (model.QueryType == QueryType.Membership)
            {
                if (e.Parameter == model.miView_IncludeSummary)
                {
                    Menu_Enabled = model.QueryType != QueryType.Multidimensional_Summary;
                }
                else if (e.Parameter == model.miView_IncludeList)
                {
                    Menu_Enabled = model.QueryType != QueryType.Multidimensional_List;
                }
            }
            // These three checks run last for every query type and overwrite any earlier result.
            // Each enables its item unless the model already has the matching type, so Append is
            // disabled only for Write.
            if(e.Parameter == model.miView_IncludeAppend)
            {
                Menu_Enabled = model.QueryType != QueryType.Write;
            }
            else if(e.Parameter == model.miView_IncludeTableColumns)
            {
                Menu_Enabled = model.QueryType != QueryType.Utility;
            }
            else if (e.Parameter == model.miView_IncludeFindReplace)
            {
                Menu_Enabled = model.QueryType != QueryType.Utility_FindReplace;
            }

            e.CanExecute = Menu_Enabled;
            e.Handled = true;
        }

        public override void OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            AtlasUserContentControlDataSource model = sender as AtlasUserContentControlDataSource;
            // If the parameter matches none of the menu items, this stays as -1 cast to QueryType,
            // and that value is still passed to the model.
            QueryType type = (QueryType)(-1);
            // These are independent ifs rather than else-ifs, so if two menu items were the same
            // object, the later match would set the type.
            if (e.Parameter == model.miView_IncludeCrossTab)
            {
                type = QueryType.Multidimensional_CrossTab;
            }
            if (e.Parameter == model.miView_IncludePivotTable)
            {
                type = QueryType.Multidimensional_PivotTable;
            }
            if (e.Parameter == model.miView_IncludeSummary)
            {
                type = QueryType.Multidimensional_Summary;
            }
            if (e.Parameter == model.miView_IncludeList)
            {
                type = QueryType.Multidimensional_List;
            }           
            if (e.Parameter == model.miView_IncludeAppend)
            {
                type = QueryType.Write;
            }
            if (e.Parameter == model.miView_IncludeTableColumns)
            {
                type = QueryType.Utility;
            }
            if (e.Parameter == model.miView_IncludeFindReplace)
            {
                type = QueryType.Utility_FindReplace;
            }

            // The menu item itself is passed along with the type derived from it.
            model.Event_View_Include(type, e.Parameter);
        }
    }
}
