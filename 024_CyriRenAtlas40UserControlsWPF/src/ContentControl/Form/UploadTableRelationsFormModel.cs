/*
 * An empty model with only a parameterless constructor and no state.
 */
namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class UploadTableRelationsFormModel
    {
        public UploadTableRelationsFormModel()
        {
        }
    }
}
