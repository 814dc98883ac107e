/*
 * Wraps an AxField, keeps the name CommonHelper derives from it, and builds a FieldOutputField for
 * it against any given data source.
 */
using System.Windows;
using System.Windows.Controls;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.UserControlsWPF.Common;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.UserControlsWPF.Common.ViewModel;
using CyriRen.Atlas40.AtlasCommon.Type;
using CyriRen.Atlas40.AtlasCommon.AxType;


namespace CyriRen.Atlas40.UserControlsWPF.ContentControl.Form
{
    public class UploadFieldViewModel : ViewModelBase
    {
        public UploadFieldViewModel(AtlasCommon.AxType.AxField field)
        {
            Field = field;
            this.Name = CommonHelper.GetName(field);
        }

        public string Name { get; private set; }

        public AtlasCommon.AxType.AxField Field { get; private set; }

        public FieldOutputField BuildField(DataSource ds)
        {
            // Creates a new output field on each call, taking its label and type from CommonHelper
            // and passing null as the first argument.
            return new FieldOutputField(null, Name, CommonHelper.GetLabel(Field), ds, CommonHelper.GetAxType(Field));
        }

    }
}
