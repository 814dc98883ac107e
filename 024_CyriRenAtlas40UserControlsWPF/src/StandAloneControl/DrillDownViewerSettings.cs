/*
 * Saves a window's position and size as XML in a file named after the assembly version, and
 * restores them later. When loading, the values are clamped into the combined screen area.
 * SettingsSave reads the existing settings first, so any other loaded values are written back, and
 * then overwrites the four geometry values. RestoreSettings changes the window only when a
 * settings file could be read.
 */
namespace CyriRen.Atlas40.UserControlsWPF.StandAloneControl
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Xml.Serialization;

    using CyriRen.Atlas40.AtlasCommon;

    /// <summary>
    /// Manage Application Form Settings Saving/Loading
    /// </summary>
    public static class DrillDownViewerSettings
    {
        /// <summary>
        /// Restore the form state from a file
        /// </summary>
        /// <param name="window"></param>
        public static void RestoreSettings(Window window)
        {
            DataGridViewerSettings settings = LoadSettings();

            if (settings != null)
            {
                window.Left = settings.X;
                window.Top = settings.Y;
                window.Width = settings.Width;
                window.Height = settings.Height;
            }
        }

        /// <summary>
        /// Save the Forms State to a file
        /// </summary>
        /// <param name="window">The Window to save</param>
        public static void SettingsSave(Window window)
        {
            DataGridViewerSettings settings = LoadSettings();

            if (settings == null)
            {
                settings = new DataGridViewerSettings();
            }

            settings.X = window.Left;
            settings.Y = window.Top;
            settings.Width = window.Width;
            settings.Height = window.Height;

            string filename = GetFilename();

            // FileMode.Create replaces any earlier contents, so the file holds only the newly
            // serialized settings.
            using (AtlasFileStream fs = AtlasFile.OpenStream(filename, FileMode.Create, FileAccess.ReadWrite))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DataGridViewerSettings));
                serializer.Serialize(fs, settings);

                fs.Close();
            } 
        }

        /// <summary>
        /// Load the users form settings
        /// </summary>
        /// <returns>The users form settings</returns>
        public static DataGridViewerSettings LoadSettings()
        {
            DataGridViewerSettings settings = null;

            // Any failure while reading, deserializing or clamping is logged and turns into null.
            // RestoreSettings then leaves the window as it is, and SettingsSave starts from fresh
            // settings.
            try
            {
                string filename = GetFilename();

                if (AtlasFile.FileExists(filename))
                {
                    using (AtlasFileStream fs = AtlasFile.OpenStream(filename, FileMode.Open, FileAccess.ReadWrite))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DataGridViewerSettings));
                        settings = (DataGridViewerSettings)serializer.Deserialize(fs);

                        fs.Close();
                    }
                }

                if (settings != null)
                {
                    Rect workingArea = GetTotalScreenArea();

                    // Overflow is corrected first by shifting left or up, then negatives are set
                    // to zero, so the top-left edge wins. For example, a 3840-wide area with X
                    // 3500 and Width 800 gives X 3040, and a window wider than the area ends at X
                    // 0.
                    if (settings.X + settings.Width > workingArea.Width)
                    {
                        settings.X = workingArea.Width - settings.Width;
                    }

                    if (settings.Y + settings.Height > workingArea.Height)
                    {
                        settings.Y = workingArea.Height - settings.Height;
                    }

                    if (settings.X < 0)
                    {
                        settings.X = 0;
                    }

                    if (settings.Y < 0)
                    {
                        settings.Y = 0;
                    }
                }

            }
            catch(Exception ex)
            {
                AtlasEventLog.Write("Failed to load drill down settings",ex);
                settings = null;
            }

            return settings;
        }

        /// <summary>
        /// Get the Filename for where the form settings a saved
        /// </summary>
        /// <returns>The filename</returns>
        private static string GetFilename()
        {
            // Because the version is in the name, each assembly version keeps its own file, and a
            // new version starts with no saved geometry.
            return Path.Combine("DrillDownViewer", String.Format("DrillDownViewerDrillDownViewer.{0}.dat", Assembly.GetExecutingAssembly().GetName().Version));
        }

        private static Rect GetTotalScreenArea()
        {
            // The result sits at the origin, with the summed width of all screens and the height
            // of the tallest one. For example, screens of 1920x1080 and 1280x1024 give 3200x1080.
            Rect res = new Rect();
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (screen.Bounds.Height > res.Height) res.Height = screen.Bounds.Height;
                res.Width += screen.Bounds.Width;
            }
            return res;
        }
    }
}
