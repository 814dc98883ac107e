/*
 * Loads an icon from the assembly's resources by id, returning null when no resource has that id.
 */
using CyriRen.Atlas6.AddIn.Base.Properties;
using System;
using System.Drawing;

namespace CyriRen.Atlas6.AddIn.Base
{
    #region Resources

    class Resources : Properties.Resources
    {
        /// <summary>
        /// Never assigned here, so it stays null and lookups use the current UI culture.
        /// </summary>
        static System.Globalization.CultureInfo resourceCulture;
        public static System.Drawing.Icon Icon(String resourceID)
        {
            object resourcesObj = Base.Properties.Resources.ResourceManager.GetObject(resourceID, resourceCulture);
            if (resourcesObj == null)
            {
                return null;
            }
            else
            {
                // A resource that is not an Icon makes this cast throw InvalidCastException.
                return (System.Drawing.Icon)resourcesObj;
            }
        }
    }

    #endregion
}
