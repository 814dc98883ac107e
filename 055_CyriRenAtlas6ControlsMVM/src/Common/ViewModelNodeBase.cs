/*
 * Lets view models pass messages up a chain of logical parents. By default a node's Handle
 * forwards the message to its parent, so it climbs until it reaches a node with no parent or an
 * override that stops it.
 */
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public static class NodeHelper
    {
        public static void ParentHandle(this INode node, INodeMessage message)
        {
            if (node.LogicalParent != null)
                node.LogicalParent.Handle(message);
        }

        public static void LinkLogicalParent(this INode node, INode parent)
        {
            node.LogicalParent = parent;
        }

        public static void UnlinkLogicalParent(this INode node)
        {
            node.LogicalParent = null;
        }
    }

    public class ViewModelNodeBase : ViewModelBase, INode
    {
        public INode LogicalParent { get; set; }

        public virtual void Handle(INodeMessage message)
        {
            NodeHelper.ParentHandle(this, message);
        }
    }


}
