/*
 * Message and change types passed between content nodes. The INodeMessage types carry either a
 * content view model or a container change, and the IContentChanged types describe table edits by
 * index or by column. Most are plain holders filled in their constructor.
 * GetIsLoadContentAsyncMessage is the exception: it starts empty and carries Handled and Result
 * flags for whoever handles it to set.
 */
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class ContentSelectionChangedMessage : INodeMessage
    {
        public ContentViewModelBase Content { get; set; }

        public ContentSelectionChangedMessage(ContentViewModelBase content)
        {
            Content = content;
        }

    }

    public class ContentValueChangedMessage : INodeMessage
    {
        public ContentViewModelBase Content { get; set; }

        public ContentValueChangedMessage(ContentViewModelBase content)
        {
            Content = content;
        }
    }

    public class ContainerContentChanged : INodeMessage
    {
        public IContentContainer Container { get; set; }

        public IContentChanged Change { get; set; }

        /// <summary>
        /// Only Change is set here; Container stays null until it is assigned separately.
        /// </summary>
        public ContainerContentChanged(IContentChanged change)
        {
            Change = change;
        }
    }

    public class TableColumnMoved : IContentChanged
    {
        /// <summary>
        /// Both indices are stored as given, with no range check, so the receiver decides what the
        /// positions refer to.
        /// </summary>
        public int FromIndex { get; private set; }
        public int ToIndex { get; private set; }

        public TableColumnMoved(int fromIndex, int toIndex)
        {
            FromIndex = fromIndex;
            ToIndex = toIndex;
        }
    }

    public class TableColumnFormatChanged : IContentChanged
    {
        public TableColumnViewModel Column { get; private set; }

        public TableColumnFormatChanged(TableColumnViewModel column)
        {
            Column = column;
        }
    }

    public class TableGroupAdded : IContentChanged
    {
        public TableColumnViewModel Column { get; private set; }
        /// <summary>
        /// Unlike Column, InsertIndex can still be changed after construction.
        /// </summary>
        public int InsertIndex { get; set; }

        public TableGroupAdded(int insertIndex, TableColumnViewModel column)
        {
            InsertIndex = insertIndex;
            Column = column;
        }
    }

    public class TableGroupRemoved : IContentChanged
    {
        public int GroupIndex { get; set; }

        public TableGroupRemoved(int groupIndex)
        {
            GroupIndex = groupIndex;
        }
    }

    public class TableGroupMoved : IContentChanged
    {
        public int MoveFrom { get; set; }
        public int MoveTo { get; set; }

        /// <summary>
        /// Both values are stored exactly as passed, so the assignment order has no effect.
        /// </summary>
        public TableGroupMoved(int moveFrom, int moveTo)
        {
            MoveTo = moveTo;
            MoveFrom = moveFrom;
        }
    }

    public class GetIsLoadContentAsyncMessage : INodeMessage
    {
        public bool Handled { get; set; }

        public bool Result { get; set; }

    }
}
