/*
 * The parameter editor contract: controller access, a bool check on whether a rename is allowed,
 * the rename itself, and saving a parameter.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Panes;

namespace CyriRen.Atlas6.Controls.MVM.DocumentProperties.Parameters
{
    public interface IEditParameterCallback
    {
        IAtlasController Atlas { get; }
        bool CanRenameParameter(ParameterViewModel parameter, string newName);
        void OnRenameParameter(ParameterViewModel parameter, string newName);
        void SaveParameter(ParameterViewModel parameter);
    }
}
