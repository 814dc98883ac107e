/*
 * Callbacks a filter server group uses to edit, add or remove filters through its host.
 */
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public interface IFilterServerGroupCallback
    {
        void OnEditFilter(IEditField filterNode);
        void AddFilterFromAddMore(NewFilter filter);
        void RemoveFilter(NewFilter filterNode);
    }
}
