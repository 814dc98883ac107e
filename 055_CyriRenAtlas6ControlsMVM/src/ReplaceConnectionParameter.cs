/*
 * Holds one old-to-new connection name pair. It is passed to query replacement and to the replaced
 * callback.
 */
namespace CyriRen.Atlas6.Controls.MVM
{
    public class ReplaceConnectionParameter
    {
        public ReplaceConnectionParameter(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }

        public string NewName { get; }

        public string OldName { get; }
    }
}
