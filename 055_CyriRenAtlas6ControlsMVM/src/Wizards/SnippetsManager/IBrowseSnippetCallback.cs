/*
 * Declares the notification carrying the snippet FileInfo picked by browsing.
 */
using System.IO;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public interface IBrowseSnippetCallback
    {
        void OnBrowseCompleted(FileInfo snippetFile);
    }
}
