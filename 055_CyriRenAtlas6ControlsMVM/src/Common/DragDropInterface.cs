using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using System;
using System.Linq;
using System.Windows;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    /// <summary>
    /// Provide abstraction from actual technical drag drop implementation used by views.
    /// This is to allow a more custom DataObject to be returns based on context.
    /// Example : Atlas drag drop of query from left pane, uses client query object as
    /// DataObject, but when a range from Excel is dragged, range string is used as DataObject.
    /// </summary>
    public interface IDragDropCallback
    {
        DataObject BeginDrag(object dataContext);
        void EndDrag();
        void CancelDrag();
    }

    public interface IHelpCallback
    {
        void ShowErrorMessage(string errorMessage, params Exception[] exception);
    }

    /// <summary>
    /// Node in a logical tree; messages are handled by a node and may be passed to LogicalParent.
    /// </summary>
    public interface INode
    {
        INode LogicalParent { get; set; }
        void Handle(INodeMessage message);
    }

    /// <summary>
    /// Lets a record-count row read the status of the operation it belongs to.
    /// </summary>
    public interface IRecordCount
    {
        RuntimeStatus Status { get; }
    }

    /// <summary>
    /// Running until the operation ends in Success or Error.
    /// </summary>
    public enum RuntimeStatus
    {
        Running,
        Success,
        Error
    }

    /// <summary>
    /// Next moves to the following page; Insert is the final wizard step.
    /// </summary>
    public enum WizardNextCommandType
    {
        Next,
        Insert,
        // Used by CyriRen.Atlas6.Controls (054) WizardView2: a last step that applies.
        Apply,
        // Used by CyriRen.Atlas6.DesktopClient.MVM (060) page wizards: a step that goes on or finishes.
        NextOrFinish,
        // Used by CyriRen.Atlas6.Scheduler.MVM (069) NewScheduleWizardViewModel: the last step, which creates.
        Finish
    }

    public enum DocumentationIcon
    {
        Web,
        Video,
        Yammer,
        YouTube,
        LinkedIn,
        Facebook,
    }
}
