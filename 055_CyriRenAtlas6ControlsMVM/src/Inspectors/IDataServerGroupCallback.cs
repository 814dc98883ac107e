/*
 * Callbacks a data server group uses to edit, add or remove output fields through its host.
 */
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public interface IDataServerGroupCallback
    {
        void OnEditField(IEditField fieldNode);

        void AddFieldFromAddMore(IOutputField field);
        bool RemoveField(IOutputField outputField, bool checkUsage = false);
    }
}
