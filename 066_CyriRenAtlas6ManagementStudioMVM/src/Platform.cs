/*
 * Holds one data platform choice for display: its DataPlatform value with a label, a description
 * and an icon, all plain settable properties with no checks.
 */
using System.Windows.Media;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ManagementStudio.MVM
{
    public class Platform
    {
        public DataPlatform DataPlatform
        {
            get; set;
        }
        public string Label
        {
            get;
            set;
        }
        public string Description
        {
            get; set;
        }

        public ImageSource Icon
        {
            get; set;
        }

    }
}
