/*
 * Mirrors the common IFieldNodeCallback for FilterNode. It offers Atlas and State, the same add,
 * remove, edit-properties and browse-main-table actions, and adds OnPickFilter.
 */
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Common
{
    public interface IFilterNodeCallback
    {
        IAtlasController Atlas { get; }
        ApplicationState State { get; }

        void OnAddField(FilterNode filterNode);
        void OnRemoveField(FilterNode filterNode);
        void OnEditProperties(FilterNode filterNode);
        void OnBrowseMainTable(FilterNode filterNode);
        void OnPickFilter(FilterNode filterNode);
    }
}
