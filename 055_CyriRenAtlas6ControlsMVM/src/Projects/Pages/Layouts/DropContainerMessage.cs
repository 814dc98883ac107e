/*
 * Message types that containers and layouts pass through the node tree: a drop, a value change, a
 * selection change, a batch deletion and a rename request. Each carries the container or data
 * given to its constructor. DropContainerMessage additionally exposes a settable DropHandled flag
 * that a receiver can set and the sender can read afterwards.
 */
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts
{
    public class DropContainerMessage : INodeMessage
    {
        public bool DropHandled { get; set; } // hacky, but needed to let diagram know it has happened

        public IContentContainer Container { get; private set; }

        public DropContainerMessage(IContentContainer container)
        {
            Container = container;
        }
    }

    public class ContainerValueChangedMessage : INodeMessage
    {
        public IContentContainer Container { get; private set; }

        public ContainerValueChangedMessage(IContentContainer container)
        {
            Container = container;
        }
    }

    public class ContainersDeletedMessage : INodeMessage
    {
        public System.Collections.Generic.List<IContentContainer> RemovedContainers { get; private set; }

        /// <summary>
        /// The list reference is stored as given, so later changes to that same list show through
        /// the message.
        /// </summary>
        public ContainersDeletedMessage(System.Collections.Generic.List<IContentContainer> removedContainers)
        {
            RemovedContainers = removedContainers;
        }
    }
    
    public class ContainerSelectionChangedMessage : INodeMessage
    {
        public IContentContainer Container { get; private set; }

        public ContainerSelectionChangedMessage(IContentContainer container)
        {
            Container = container;
        }
    }

    public class RenameContainerMessage : INodeMessage
    {
        /// <summary>
        /// With no access modifier this property is private, so outside the message handlers can
        /// read only OldName and NewName.
        /// </summary>
        IContentContainer Container { get; set; } // this is not the container being renamed, it is the container requesting the renamed
        public string OldName { get; set; }
        public string NewName { get; set; }

        public RenameContainerMessage(IContentContainer container, string oldName, string newName)
        {
            Container = container;
            OldName = oldName;
            NewName = newName;
        }
    }
}
