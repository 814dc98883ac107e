using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.CommonClient.AddIn.Common;

namespace CyriRen.Atlas6.Controls.MVM
{
    /// <summary>
    /// Instances come only from the factory methods, since the constructor is private.
    /// </summary>
    public class DesktopClientStartOptions
    {
        /// <summary>
        /// Enable showing caches in side tree
        /// </summary>
        public Func<List<CacheDefinition>> GetCacheDefinitions { get; set; }

        /// <summary>
        /// The project to open
        /// </summary>
        public Project Project { get; set; }

        /// <summary>
        /// Callback methods for when OK is pressed, to be able to reopen the dialog afterwards step by step
        /// </summary>
        public Action<Project> ApplyCallback { get; set; }

        public Func<string, bool, bool, ResolveControlResult> GetControlValues { get; set; }

        /// <summary>
        /// Activate a page selected in a tab, or just all visible tabs
        /// </summary>
        public int ActivePageIndex { get; set; }

        /// <summary>
        /// Whether to save presentation when closing the designer. E.g. for the dialog, this will be true because it will be opened from different entry points and saved back there.
        /// </summary>
        public bool IsSavePresentationOnClose { get; set; }

        /// <summary>
        /// Shows a File>Save and a File>Open menu
        /// </summary>
        public bool IsShowMainMenu { get; set; }

        /// <summary>
        /// Shows ok/cancel buttons
        /// </summary>
        public bool IsShowDialogButtons { get; set; }

        /// <summary>
        /// Enables adding new pages with + button in tabs
        /// </summary>
        public bool IsShowAddNewPageButtonInTab { get; set; }

        /// <summary>
        /// Enables  show thumbnails at tab
        /// </summary>
        public bool IsShowPageThumbnailsTab { get; set; }

        /// <summary>
        /// Defaults leave callbacks non-null so callers can invoke them without checks.
        /// ActivePageIndex -1 means no single page is chosen.
        /// </summary>
        private DesktopClientStartOptions()
        {
            IsShowMainMenu = true;
            IsShowDialogButtons = true;
            IsShowPageThumbnailsTab = true;
            ActivePageIndex = -1;
            ApplyCallback = project => { };
            // The default resolver reports every control as unresolved.
            GetControlValues = (cn, p, f) => new ResolveControlResult { IsResolved = false };
        }

        /// <summary>
        /// Embedded editor: full UI with OK/Cancel, and the caller saves the result.
        /// </summary>
        public static DesktopClientStartOptions CreateEditDialog()
        {
            return new DesktopClientStartOptions
            {
                IsShowAddNewPageButtonInTab = true,
                IsSavePresentationOnClose = false,
                IsShowMainMenu = true,
                IsShowPageThumbnailsTab = true,
                IsShowDialogButtons = true
            };
        }

        /// <summary>
        /// Read-only viewer: menus, thumbnails, add-page button and dialog buttons are all hidden.
        /// </summary>
        public static DesktopClientStartOptions CreateViewOnly()
        {
            return new DesktopClientStartOptions
            {
                IsShowAddNewPageButtonInTab = false,
                IsSavePresentationOnClose = false,
                IsShowMainMenu = false,
                IsShowPageThumbnailsTab = false,
                IsShowDialogButtons = false
            };
        }

        /// <summary>
        /// Stand-alone designer: no OK/Cancel, so the designer saves the presentation itself when
        /// it closes.
        /// </summary>
        public static DesktopClientStartOptions CreateStandalone()
        {
            return new DesktopClientStartOptions
            {
                IsShowAddNewPageButtonInTab = true,
                IsShowDialogButtons = false,
                IsSavePresentationOnClose = true, // means saving presentation work like "save as.." in excel
                IsShowMainMenu = true,
                IsShowPageThumbnailsTab = true
            };
        }
    }
}
