/*
 * Converts images and icons into OLE IPictureDisp objects through AxHost's protected static
 * GetIPictureDispFromPicture, which is reachable only from a class derived from AxHost.
 */
using System.Drawing;
using System.Windows.Forms;
using stdole;

namespace CyriRen.Atlas6.AddIn.Base
{
    internal class ImageConverter : AxHost
    {
        private ImageConverter()
            : base("")
        {
        }

        public static IPictureDisp ConvertImage(Image img)
        {
            return (IPictureDisp)GetIPictureDispFromPicture(img);
        }

        public static IPictureDisp ConvertIcon(Icon icn)
        {
            return ConvertImage(icn.ToBitmap());
        }
    }
}
