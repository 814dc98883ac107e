/*
 * Mirrors the controller's workspaces and current workspace for binding. A selection made through
 * CurrentWorkspace is written back to the controller and reported through the change callback,
 * while Update pulls the list and current workspace from the controller without writing anything
 * back.
 */
using System;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Controls.MVM.Panes;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders.Common;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Controls.MVM.Common
{
    public class WorkspaceSessionViewModel : ViewModelBase, IUpdateListener
    {
        readonly ObservableCollection2<IWorkspace> _workspaces = new ObservableCollection2<IWorkspace>();

        public WorkspaceSessionViewModel(IAtlasController atlas, Action workspaceChangedCallback)
        {
            WorkspaceChangedCallback = workspaceChangedCallback;
            Atlas = atlas;
            // With a null controller the list starts empty; Update and a changing CurrentWorkspace
            // assignment still need a controller.
            if (Atlas != null)
            {
                Workspaces.AddRange(Atlas.Workspaces);
            }
        }

        private Action WorkspaceChangedCallback { get; set; }

        private IAtlasController Atlas { get; set; }

        private IWorkspace _currentWorkspace;

        public IWorkspace CurrentWorkspace
        {
            get
            {
                return _currentWorkspace;
            }
            set
            {
                // The controller and the callback are touched only when the selection actually
                // changes.
                if (SetCurrentWorkspace(value))
                {
                    this.Atlas.CurrentWorkspace = value;

                    if (WorkspaceChangedCallback != null)
                    {
                        WorkspaceChangedCallback();
                    }
                }
            }
        }

        bool SetCurrentWorkspace(IWorkspace value)
        {
            // Changes the local value and raises the notice without touching the controller;
            // Update uses it to follow the controller's current workspace.
            return Set(() => CurrentWorkspace, ref _currentWorkspace, value);
        }

        public ObservableCollection2<IWorkspace> Workspaces
        {
            get
            {
                return _workspaces;
            }
        }

        public void Update()
        {
            Update(false);
        }

        public void Update(bool isNotifyCallback)
        {
            // The list is cleared and refilled while events are suspended, and the change callback
            // below also runs before ResumeEvents.
            Workspaces.SuspendEvents();
            Workspaces.Clear();
            Workspaces.AddRange(Atlas.Workspaces);

            // The callback fires when the controller's current workspace differs from the local
            // one, or whenever isNotifyCallback is true; Update() with no argument passes false.
            if (SetCurrentWorkspace(Atlas.CurrentWorkspace) || isNotifyCallback)
            {
                if (WorkspaceChangedCallback != null)
                {
                    WorkspaceChangedCallback();
                }
            }
            Workspaces.ResumeEvents();
        }

    }
}
