/*
 * Groups ProjectFileViewModel items by their ProjectType value.
 */
using System.Globalization;
using System.Windows.Data;
using MVM=CyriRen.Atlas6.DesktopClient.MVM;

namespace CyriRen.Atlas6.DesktopClient.Shared.View
{
    public class GroupProjectByDeviceType : PropertyGroupDescription
    {
        public override object GroupNameFromItem(object item, int level,
            CultureInfo culture)
        {
            var pfvm =
                        item as MVM.ViewModel.ProjectFileViewModel;
            // Any other item falls back to the base PropertyGroupDescription, which groups by its
            // PropertyName.
            return pfvm == null ? base.GroupNameFromItem(item, level,culture) : pfvm.ProjectType;
        }
    }
}
