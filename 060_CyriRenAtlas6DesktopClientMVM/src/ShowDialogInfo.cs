/*
 * Carries the size, optional minimum size and SizeToContent mode to use when a dialog is shown.
 */
using System.Windows;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.DesktopClient.MVM
{

    public class ShowDialogInfo
    {
        public Size Size { get; set; }
        public Size? MinSize { get; set; }

        public SizeToContent SizeToContent { get; set; }

        public ShowDialogInfo()
        {
            
        }
    }
}
