/*
 * Groups the host contracts of the snippet wizards. The import, move-copy, save and
 * directory-selector contracts extend INavigation, so each of their implementers also exposes a
 * Navigation object; the others declare plain completion or action callbacks. Import and move-copy
 * both name the target IWorkspace, ImportDirNode, AtlasSnippet and title. Import reports
 * completion in one call, while move-copy separates SaveSnippet from OnMoveCompleted.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsLibrary;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public interface IImportSnippetWizardCallback : INavigation
    {
        void OnImportCompleted(IWorkspace workspace, ImportDirNode directory, AtlasSnippet snippet, string title);
    }

    public interface IMapSnippetDataSourcesCallback
    {
        void OnMapDataSourcesCompleted(AtlasSnippet snippet);
    }

    public interface IMoveCopySnippetWizardCallback : INavigation
    {
        void SaveSnippet(IWorkspace workspace, ImportDirNode directory, AtlasSnippet snippet, string title);
        void OnMoveCompleted();
    }

    public interface INavigation
    {
        CyriRen.Atlas6.Controls.MVM.Common.Navigation Navigation { get; }
    }

    public interface ISaveSnippetWizardCallback : INavigation
    {
        void OnSaveCompleted(ImportSnippetContext context, AtlasSnippet snippet);
    }

    /// <summary>
    /// AreSnippetOperationsEnabled sits beside the per-snippet actions, and those actions take a
    /// SnippetNode, not a SnippetNode2.
    /// </summary>
    public interface ISnippetNode2Callback
    {
        void OnEditSnippet(SnippetNode snippet);
        void OnShareSnippet(SnippetNode snippet);
        void OnMoveCopySnippet(SnippetNode snippet);

        bool AreSnippetOperationsEnabled { get; }

        void OnManageSnippetConnection(SnippetNode snippet);
    }

    public interface ISnippetNode2Events
    {
        void OnSnippetDeleted();
        void OnSnippetDuplicated(string duplicatedFileName);
        void OnSnippetRenamed();
    }

    public interface ISnippetsDirectorySelectorCallback : INavigation
    {
        void OnImportSnippet();
        void ShowSnippetsFolder(IWorkspace workspace, DirNode directory);
    }
}
