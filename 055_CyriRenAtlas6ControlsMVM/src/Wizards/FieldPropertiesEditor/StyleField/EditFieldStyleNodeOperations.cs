/*
 * Lists the places a field style can apply to, and declares the callback that receives an
 * EditFieldStyleNode to update its grouping state.
 */
using System.Linq;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField
{
    public enum FieldStyleType
    {
        ReportColumn,
        ReportGroup,
        Chart,
        MatrixSide,
        MatrixTop,
        MatrixValue,
        Lookup
    }

    public interface IEditFieldStyleNodeCallback
    {
        void UpdateGroupingState(EditFieldStyleNode fieldStyleNode);
    }
}
