using System.Windows;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.ManagementStudio.Classes
{
    /// <summary>
    /// The user's Management Studio window placement and tree splitter position, kept between runs
    /// in the user's application data folder.
    /// </summary>
    public class ManagementStudioUserSettings
    {
        private const string FileName = "ManagementStudioUserSettings";

        public class Placement
        {
            public float Left { get; set; }
            public float Top { get; set; }
            public float Width { get; set; }
            public float Height { get; set; }
            public WindowState WindowState { get; set; }
        }

        public ManagementStudioUserSettings()
        {
            WindowPlacement = new Placement();
        }

        public Placement WindowPlacement { get; set; }

        public double SplitterPos { get; set; }

        /// <summary>
        /// Returns empty settings (zero height) when nothing was saved yet.
        /// </summary>
        public static ManagementStudioUserSettings Load()
        {
            return AtlasFile.Load<ManagementStudioUserSettings>(AtlasFile.AtlasIOLocation.AppData, FileName);
        }

        public void Save()
        {
            AtlasFile.Save(this, AtlasFile.AtlasIOLocation.AppData, FileName);
        }
    }
}
