/*
 * Commands and editing actions a rich text content view exposes: hyperlinks, bookmarks, images and
 * indentation.
 */
using System.Windows.Input;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public interface IRtfContentView
    {
        ICommand InsertHyperlinkCommand { get; }
        ICommand ManageBookmarksCommand { get; }

        void InsertImage();

        void Indent();

        void Unindent();
    }
}
