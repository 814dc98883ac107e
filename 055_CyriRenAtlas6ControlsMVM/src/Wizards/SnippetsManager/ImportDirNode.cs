/*
 * Directory node for an import target that passes the given directory and name to the base DirNode
 * with null as the third argument.
 */
using System.IO;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.SnippetsManager
{
    public class ImportDirNode : DirNode
    {
        public ImportDirNode(DirectoryInfo dir, string name)
            : base(dir, name, null)
        { }
    }
}
