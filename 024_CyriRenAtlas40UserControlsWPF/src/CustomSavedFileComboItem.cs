/*
 * Combo box entry for a saved query file. Its data is the file path paired with where the file is
 * saved, and its visible content is an icon plus the bare file name. The three constructors differ
 * only in how they choose the icon key. Equals matches on location and the displayed label, not on
 * the stored path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using CyriRen.Atlas40.UserControlsWPF.ContentControl;

namespace CyriRen.Atlas40.UserControlsWPF
{
    public class CustomSavedFileComboItem : CustomComboBoxItem<KeyValuePair<string, AtlasUserControlIO.SavedQueryLocation>>
    {
        public static string IMAGE_SHARED = "shared";
        public static string IMAGE_LOCAL = "local";

        public CustomSavedFileComboItem(string name, AtlasUserControlIO.SavedQueryLocation location)
            : base(new KeyValuePair<string, AtlasUserControlIO.SavedQueryLocation>(name, location))
        {
            // Keeps the text after the last backslash and before the first dot. For example,
            // "dir\report.v2.xml" gives "report", and a name with no backslash or dot is kept
            // whole.
            var nameParts = name.Split('\\');
            var fileName = nameParts[nameParts.Length - 1];
            var nameignoreExt = fileName.Split('.')[0];

            // The location enum's name serves as the icon key.
            Content = AtlasUserControlHelper.ImageText(location.ToString(), nameignoreExt);
        }

        public CustomSavedFileComboItem(string name, AtlasUserControlIO.SavedQueryLocation location, string icon)
            : base(new KeyValuePair<string, AtlasUserControlIO.SavedQueryLocation>(name, location))
        {
            var nameParts = name.Split('\\');
            var fileName = nameParts[nameParts.Length - 1];
            var nameignoreExt = fileName.Split('.')[0];

            Content = AtlasUserControlHelper.ImageText(icon, nameignoreExt);
        }

        /// <summary>
        /// Maps the flag to Shared or Local, and takes the icon key from IMAGE_SHARED or
        /// IMAGE_LOCAL.
        /// </summary>
        public CustomSavedFileComboItem(string name, bool shared)
            : base(new KeyValuePair<string, AtlasUserControlIO.SavedQueryLocation>(name, (shared ? AtlasUserControlIO.SavedQueryLocation.Shared : AtlasUserControlIO.SavedQueryLocation.Local)))
        {
            var nameParts = name.Split('\\');
            var fileName = nameParts[nameParts.Length - 1];
            var nameignoreExt = fileName.Split('.')[0];

            Content = AtlasUserControlHelper.ImageText((shared ? IMAGE_SHARED : IMAGE_LOCAL), nameignoreExt);
        }

        public bool Equals(string name, AtlasUserControlIO.SavedQueryLocation location)
        {
            // The label is read back from Content, which was built from the trimmed file name, so
            // callers should pass a name without folder or extension. The comparison is
            // case-sensitive.
            var itemName = AtlasUserControlHelper.ExtractElementLabelContent(Content as UIElement);
            return this.Data.Value == location && itemName.Equals(name);
        }

        public bool IsShared()
        {
            return this.Data.Value == AtlasUserControlIO.SavedQueryLocation.Shared;
        }
    }
}
