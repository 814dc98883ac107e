/*
 * Defines the shapes that group snippets for display. A workspace group has a label and a list of
 * folder groups, and each folder group has a label, a callback, a top-level flag and a list of
 * SnippetNode2 items. Both lists are created along with their owner and cannot be replaced, so
 * callers fill them in place.
 */
using System.Collections.Generic;
using System.Windows;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager;


namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary
{
    public class SearchWorkspaceGroup
    {
        public string Label { get; set; }

        public List<SnippetFolderGroup> Groups
        {
            get { return _groups; }
        }
        /// <summary>
        /// The field is readonly, so every caller adds to this same list.
        /// </summary>
        private readonly List<SnippetFolderGroup> _groups = new List<SnippetFolderGroup>(); 
    }

    public class SnippetFolderGroup
    {

        /// <summary>
        /// The label may be null, because Label hides null by returning an empty string.
        /// </summary>
        public SnippetFolderGroup(string label, ISnippetFolderGroupCallback callback)
        {
            Label = label; 
            Callback = callback; 
        }

        public ISnippetFolderGroupCallback Callback { get; set; }

        private string _label;
        public string Label
        {
            // Never returns null; an unset or null label reads as the empty string.
            get { return _label ?? string.Empty; }
            set { _label = value; }
        }

        private readonly List<SnippetNode2> _snippets = new List<SnippetNode2>();
        public List<SnippetNode2> Snippets
        {
            get { return _snippets; }
        }

        /// <summary>
        /// Not set anywhere in this class; whoever builds the group assigns it.
        /// </summary>
        public bool IsTopLevel { get; set; }

    }



}
