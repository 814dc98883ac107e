using System.Drawing;
using System.Windows.Forms;

namespace CyriRen.Atlas40.AIBase
{
    /// <summary>
    /// Derives from AxHost only to reach its protected static GetIPictureDispFromPicture; the class
    /// is never instantiated.
    /// </summary>
    internal class ImageConverter : AxHost
    {
        // This constructor is not required, but is to create some boilerplate 
        // for the constructor that actually is inherited
        // The string parameter is what was given in the GUID of the original type library.
        private ImageConverter()
            : base("")
        {

        }

        /// <summary>
        /// The actual convert functions
        /// </summary>
        /// <param name="img">Image</param>
        /// <returns>IPictureDisp</returns>
        public static stdole.IPictureDisp ConvertImage(Image img)
        {
            // Yields the OLE picture object that Office ribbon and command-bar button images
            // expect.
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(img);
        }

        /// <summary>
        /// The actual convert functions
        /// </summary>
        /// <param name="icn">Icon</param>
        /// <returns>IPictureDisp</returns>
        public static stdole.IPictureDisp ConvertIcon(Icon icn)
        {
            // Icons go through a bitmap first, so the icon's default size is used.
            return ConvertImage(icn.ToBitmap());
        }
    }
}
