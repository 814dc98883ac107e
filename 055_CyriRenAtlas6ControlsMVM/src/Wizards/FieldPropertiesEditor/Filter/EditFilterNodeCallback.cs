/*
 * Parallels the field-editing contracts for filters. IEditFilterNodeCallback offers pick, lookup
 * and browse actions for an EditFilterNode, with a matching CanBrowseFilterTable check.
 * IEditFilterNodeOperations adds or removes a NewFilter.
 */
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.Filter
{
    public interface IEditFilterNodeCallback
    {
        void OnPick(EditFilterNode node);
        void OnLookupFilter(EditFilterNode filterNode);
        void OnBrowseFilterTable(EditFilterNode filterNode);
        bool CanBrowseFilterTable(EditFilterNode filterNode);
    }

    public interface IEditFilterNodeOperations
    {        
        void OnRemoveFilter(NewFilter filter);
        void OnAddFilter(NewFilter filter);
    }
}
