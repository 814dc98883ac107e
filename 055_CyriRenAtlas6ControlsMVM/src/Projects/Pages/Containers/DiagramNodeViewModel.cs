/*
 * Node on a Telerik diagram that holds one piece of content, links that content back to itself as
 * logical parent, and passes node messages upward with ParentHandle. It also offers commands to
 * enter rename mode and to request a rename of its content. The rename request travels as a
 * RenameContainerMessage through the same Handle path.
 */
using System;
using System.Diagnostics;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers
{
    public class DiagramNodeViewModel : NodeViewModelBase, IContentContainer, INode
    {
        private ContentViewModelBase _displayedContent;
        public const string DisplayedContentPropertyName = "DisplayedContent";

        /// <summary>
        /// The diagram is assigned directly as LogicalParent; no link call is made here.
        /// </summary>
        public DiagramNodeViewModel(DiagramViewModel diagram)
        {
            LogicalParent = diagram;
        }

        public ContentViewModelBase DisplayedContent
        {
            get { return _displayedContent; }
            set
            {
                // Because of the reference check, reassigning the same content does nothing. It is
                // neither unlinked nor relinked, and no change notification is raised.
                if (!ReferenceEquals(_displayedContent, value))
                {
                    if (_displayedContent != null)
                    {
                        _displayedContent.UnlinkLogicalParent();
                    }
                    _displayedContent = value;
                    if (_displayedContent != null)
                    {
                        _displayedContent.LinkLogicalParent(this);
                    }
                    OnPropertyChanged(DisplayedContentPropertyName);
                }
            }
        }

        private string _error;
        public string Error
        {
            get { return _error; }
            // Error and Location raise a change notification on every set, even when the value is
            // unchanged.
            set
            {
                _error = value;
                OnPropertyChanged(() => Error);
            }
        }

        private Point _location;
        public Point Location
        {
            get { return _location; }
            set
            {
                _location = value;
                OnPropertyChanged(() => Location);
            }
        }

        public INode LogicalParent { get; set; }

        public RelayCommand<string> RenameCommand
        {
            get
            {
                // A new command is created on each read of the property. Its parameter is the new
                // name, while the old name is taken from DisplayedContent.Id when the command
                // runs, and this node is sent as the requester.
                return new RelayCommand<string>(newName =>
                {
                    try
                    {
                        Handle(new RenameContainerMessage(this, DisplayedContent.Id, newName));
                        OnPropertyChanged(() => DisplayedContent); // because the name of the viewmodel changes!
                    }
                    catch (Exception e)
                    {
                        // Any exception while sending the rename, including one from a null
                        // DisplayedContent, is logged as an error and not rethrown, so executing
                        // the command does not throw to its caller.
                        AtlasEventLog.Write("Unexpected exception when renaming content id", e, EventLogEntryType.Error);
                    }
                });
            }
        }

        private bool _isInRenameMode;
        public bool IsInRenameMode
        {
            get { return _isInRenameMode; }
            set
            {
                _isInRenameMode = value;
                OnPropertyChanged(() => IsInRenameMode);
            }
        }

        public RelayCommand ToggleRenameCommand
        {
            get
            {
                // This only switches rename mode on; nothing in this class sets IsInRenameMode
                // back to false.
                return new RelayCommand(() =>
                {
                    IsInRenameMode = true;
                });
            }
        }

        public void Handle(INodeMessage message)
        {
            var containerContentChanged = message as ContainerContentChanged;
            if (containerContentChanged != null)
            {
                // As in the dashboard pane, content-changed messages are stamped with this node as
                // container before going to ParentHandle.
                containerContentChanged.Container = this;
            }
            this.ParentHandle(message);
        }
    }
}
