/*
 * Supplies the display text for the content control's menus and labels as static strings. Each
 * shown string is paired with a label ID field. The static constructor collects the IDs and
 * resolves them all in one AtlasLabelResource.GetLabels call. It then fills the shown fields from
 * the returned dictionary, adding a suffix, parentheses or a substitution to some of them. A few
 * menu strings are fixed English text and never pass through the label lookup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using CyriRen.Atlas40.AtlasCommonClient;
using System.ServiceModel;
using Infragistics.Windows.Editors;
using IG = Infragistics.Windows;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasClientServiceApp;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;

namespace CyriRen.Atlas40.UserControlsWPF
{
    // Class to store strings
    public class AtlasContentControlMenuString
    {
        // strings that are not shown
        static string STR_SHARED_ID = "@LBL245";
        /// <summary>
        /// C# runs static field initializers in textual order before the static constructor body,
        /// so every ID here is already set when the lookup list is built.
        /// </summary>
        static string STR_PRIVATE_ID = "@LBL23";
        static string STR_CACHE_ID = "@LBL275";
        public static string MENU_NEW_ID = "@LBL39";
        public static string MENU_SAVE_LOCAL_ID = "@LBL70";
        public static string MENU_SAVE_AS_ID = "@LBL213";
        public static string MENU_EMAIL_ID = "@LBL157";
        public static string MENU_OPEN_ID = "@LBL179";
        public static string MENU_USE_DEFAULT_ID = "@LBL149";
        public static string MENU_PRINT_ID = "@LBL52";
        public static string MENU_EXPORT_ID = "@LBL113";
        public static string MENU_REFRESH_ID = "@LBL133";
        public static string MENU_RUN_DESIGNER_ID = "@LBL218";
        public static string MENU_PROPERTIES_ID = "@LBL215";
        public static string MENU_GROUPBY_ID = "@LBL119";
        public static string MENU_RENAME_ID = "@LBL127";
        public static string MENU_DELETE_ID = "@LBL61";
        public static string MENU_VIEW_ID = "@LBL36";
        public static string MENU_SHOW_SYSTEM_NAMES_ID = "@LBL226";
        public static string MENU_SHOW_ALL_ID = "@LBL233";
        public static string STR_SEARCH_ID = "@LBL24";
        public static string MENU_ITEM_DUPLICATE_ID = "@LBL231";
        /// <summary>
        /// These three fields name the same label, so they resolve to one template; the static
        /// constructor tells them apart only by what it puts in place of %1.
        /// </summary>
        public static string MENU_SHOW_SAVED_QUERIES_PRIVATE_ID = "@LBL367";
        public static string MENU_SHOW_SAVED_QUERIES_SHARED_ID = "@LBL367";
        public static string MENU_SHOW_CACHE_ID = "@LBL367";
        /// <summary>
        /// These read-only IDs are used only inside the static constructor. The last two have no
        /// shown field of their own and are only combined into MENU_VIEW_SORT_BY_SYSTEM_NAME.
        /// </summary>
        static readonly string FILENAME_DEFAULT_NAME_ID = "@LBL88";
        static readonly string STR_SORT_BY_ID = "@LBL41";
        static readonly string STR_SYSTEM_NAME_ID = "@LBL69";

        // strings that are shown
        static string STR_SHARED;
        /// <summary>
        /// The shown strings have no initializers and get their values only in the static
        /// constructor.
        /// </summary>
        static string STR_PRIVATE;
        static string STR_CACHE;
        public static string MENU_NEW;
        public static string MENU_SAVE_LOCAL;
        /// <summary>
        /// This one has no label ID; it is built from two other labels.
        /// </summary>
        public static string MENU_SAVE_SHARED;
        public static string MENU_SAVE_AS;
        public static string MENU_EMAIL;
        public static string MENU_OPEN;
        public static string MENU_USE_DEFAULT;
        public static string MENU_PRINT;
        public static string MENU_EXPORT;
        public static string MENU_REFRESH;
        public static string MENU_RUN_DESIGNER;
        public static string MENU_PROPERTIES;
        public static string MENU_GROUPBY;
        public static string MENU_RENAME;
        public static string MENU_DELETE;
        public static string MENU_VIEW;
        public static string MENU_SHOW_SYSTEM_NAMES;
        public static string MENU_SHOW_ALL;
        public static string STR_SEARCH;
        public static string MENU_ITEM_DUPLICATE;
        public static string FILENAME_DEFAULT_NAME;
        public static string MENU_SHOW_SAVED_QUERIES_PRIVATE;
        public static string MENU_SHOW_SAVED_QUERIES_SHARED;
        public static string MENU_SHOW_CACHE;
        /// <summary>
        /// These fixed English strings skip the label lookup, so they stay the same whatever text
        /// the resource returns.
        /// </summary>
        public static string MENU_GROUP_QUERIES = "Group saved queries";
        public static string MENU_INCLUDE = "Menu Include";
        public static string MENU_COPY_TO_SHARED = "Copy to Shared";
        public static string MENU_MOVE_TO_SHARED = "Move to Shared";
        public static string MENU_MOVE_TO_PRIVATE = "Move to Private";
        public static string MENU_COPY_TO_PRIVATE = "Copy to Private";
        public static string MENU_SETUP_LOCATION = "Setup Locations";
        /// <summary>
        /// Set by the static constructor from two labels joined together.
        /// </summary>
        public static string MENU_VIEW_SORT_BY_SYSTEM_NAME;

        /// <summary>
        /// Runs once, before the class is first used. The dictionary indexer throws
        /// KeyNotFoundException for any ID the lookup did not return. That surfaces as
        /// TypeInitializationException, and the class then stays unusable for the rest of the
        /// application domain.
        /// </summary>
        static AtlasContentControlMenuString()
        {
            // Every ID read below must appear in this list. The three show-queries entries carry
            // the same ID.
            List<string> labelIDs = new List<string> { 
                STR_SHARED_ID, 
                STR_PRIVATE_ID, 
                STR_CACHE_ID, 
                MENU_NEW_ID, 
                MENU_SAVE_LOCAL_ID, 
                MENU_SAVE_AS_ID, 
                MENU_EMAIL_ID, 
                MENU_OPEN_ID, 
                MENU_USE_DEFAULT_ID, 
                MENU_PRINT_ID, 
                MENU_EXPORT_ID, 
                MENU_REFRESH_ID, 
                MENU_RUN_DESIGNER_ID, 
                MENU_PROPERTIES_ID, 
                MENU_GROUPBY_ID, 
                MENU_RENAME_ID, 
                MENU_DELETE_ID, 
                MENU_VIEW_ID, 
                MENU_SHOW_SYSTEM_NAMES_ID, 
                MENU_SHOW_ALL_ID, 
                STR_SEARCH_ID,
                MENU_ITEM_DUPLICATE_ID,
                MENU_SHOW_SAVED_QUERIES_PRIVATE_ID,
                MENU_SHOW_SAVED_QUERIES_SHARED_ID,
                MENU_SHOW_CACHE_ID,
                FILENAME_DEFAULT_NAME_ID,
                STR_SORT_BY_ID,
                STR_SYSTEM_NAME_ID,
            };

            // One call fetches all labels, keyed by their IDs, and every assignment below reads
            // from this dictionary.
            Dictionary<string, string> labels = AtlasLabelResource.GetLabels(labelIDs);

            STR_SHARED = labels[STR_SHARED_ID];
            STR_PRIVATE = labels[STR_PRIVATE_ID];
            STR_CACHE = labels[STR_CACHE_ID];
            MENU_NEW = labels[MENU_NEW_ID];
            MENU_SAVE_LOCAL = labels[MENU_SAVE_LOCAL_ID];
            // Needs MENU_SAVE_LOCAL and STR_SHARED to be assigned first; with labels "A" and "B"
            // it yields "A (B)".
            MENU_SAVE_SHARED = MENU_SAVE_LOCAL + " (" + STR_SHARED + ")";
            MENU_SAVE_AS = labels[MENU_SAVE_AS_ID];
            MENU_EMAIL = labels[MENU_EMAIL_ID];
            MENU_OPEN = labels[MENU_OPEN_ID];
            MENU_USE_DEFAULT = labels[MENU_USE_DEFAULT_ID];
            MENU_PRINT = labels[MENU_PRINT_ID];
            MENU_EXPORT = labels[MENU_EXPORT_ID];
            MENU_REFRESH = labels[MENU_REFRESH_ID];
            MENU_RUN_DESIGNER = labels[MENU_RUN_DESIGNER_ID] + "...";
            MENU_PROPERTIES = labels[MENU_PROPERTIES_ID];
            MENU_GROUPBY = labels[MENU_GROUPBY_ID];
            MENU_RENAME = labels[MENU_RENAME_ID];
            MENU_DELETE = labels[MENU_DELETE_ID];
            MENU_VIEW = labels[MENU_VIEW_ID];
            MENU_SHOW_SYSTEM_NAMES = labels[MENU_SHOW_SYSTEM_NAMES_ID];
            MENU_SHOW_ALL = labels[MENU_SHOW_ALL_ID];
            STR_SEARCH = labels[STR_SEARCH_ID];
            MENU_ITEM_DUPLICATE = labels[MENU_ITEM_DUPLICATE_ID] + "...";
            FILENAME_DEFAULT_NAME = labels[FILENAME_DEFAULT_NAME_ID];
            // All three read the same template and replace every %1 with a different word, which
            // is why STR_PRIVATE, STR_SHARED and STR_CACHE must be set first. With template "X %1"
            // and private label "P", the result is "X P". A template without %1 gives three
            // identical strings.
            MENU_SHOW_SAVED_QUERIES_PRIVATE = labels[MENU_SHOW_SAVED_QUERIES_PRIVATE_ID].Replace("%1", STR_PRIVATE);
            MENU_SHOW_SAVED_QUERIES_SHARED = labels[MENU_SHOW_SAVED_QUERIES_SHARED_ID].Replace("%1", STR_SHARED);
            MENU_SHOW_CACHE = labels[MENU_SHOW_CACHE_ID].Replace("%1", STR_CACHE);
            // Joins the sort-by and system-name labels as "{0}: {1}", so labels "A" and "B" give
            // "A: B".
            MENU_VIEW_SORT_BY_SYSTEM_NAME = string.Format("{0}: {1}", labels[STR_SORT_BY_ID], labels[STR_SYSTEM_NAME_ID]);
        }
    }
}
