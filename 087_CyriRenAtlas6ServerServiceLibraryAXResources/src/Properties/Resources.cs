namespace CyriRen.Atlas6.ServerServiceLibrary.AX.Resources.Properties
{
    /// <summary>
    /// The installer's resources ("CyriRen.Atlas6.ServerServiceLibrary.AX.Resources.Properties.Resources"),
    /// filled from the AX service host's output at build time (build/InstallerPayload.targets).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("CyriRen.Atlas6.ServerServiceLibrary.AX.Resources.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Null when the resource is not carried.
        /// </summary>
        internal static byte[] AtlasResourceByteArray(string resourceName)
        {
            return (byte[])ResourceManager.GetObject(resourceName, resourceCulture);
        }

        internal static string AtlasResourceString(string resourceName)
        {
            return ResourceManager.GetString(resourceName, resourceCulture);
        }
    }
}
