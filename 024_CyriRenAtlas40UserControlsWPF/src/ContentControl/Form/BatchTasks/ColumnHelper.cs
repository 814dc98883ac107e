/*
 * Small static helpers for upload columns: whether a column has any output fields, and its output
 * field as read by the upload designer utility.
 */
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form.BatchTasks
{
    /// <summary>
    /// The output field of an upload column.
    /// </summary>
    public static class ColumnHelper
    {
        public static bool HasOutputField(Column column)
        {
            return column.Fields != null && column.Fields.Count > 0;
        }

        public static FieldOutputField GetOutputField(Column column)
        {
            return UploadDesignerUtility.GetFieldFromColumn(column);
        }
    }
}
