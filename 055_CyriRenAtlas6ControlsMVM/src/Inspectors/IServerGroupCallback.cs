/*
 * Host services for a server group: controller, add-more navigation, popups, and handling of
 * duplicated or deleted queries and deleted data sources.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public interface IServerGroupCallback
    {
        IAtlasController Atlas { get; }

        Navigation AddMoreNavigation { get; }

        void ShowPopup(ShowDialogParameter parameter);

        void OnDuplicateQuery(NewQuery query);

        void OnDeleteQuery(NewQuery query);

        void OnDeleteDataSource(NewQuery query, NewDataSource dataSource);
    }
}
