/*
 * Declares the delete and select actions, each taking a DirNode.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public interface IDirNodeCallback
    {
        void Delete(DirNode dirNode);
        void Select(DirNode dirNode);
    }
}
