/*
 * Adapts the main window's three task panes to the add-in document interface. The constructor
 * reads the left, right and bottom pane view models from MainViewModel once. FindPane, CreatePane
 * and ClosePanes then act on those cached instances even if the application later swaps its pane
 * properties. CreatePane builds nothing: it returns the same pane as FindPane, and both give null
 * for any other TaskPaneId.
 */
using GalaSoft.MvvmLight.CommandWpf;
using CyriRen.Atlas6.Controls.MVM.Projects;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.PaneContent;
using CyriRen.Atlas6.Controls.MVM;

namespace CyriRen.Atlas6.DesktopClient.MVM.AddInImpl
{
    public class ProjectDocument : IAddInDocument 
    {
        private MainViewModel Application { get; set; }

        private ProjectViewModel Project { get; set; }

        private PaneViewModel LeftPane { get; set; }
        private PaneViewModel RightPane { get; set; }
        private PaneViewModel BottomPane { get; set; }

        public ProjectDocument(ProjectViewModel project, MainViewModel application)
        {
            this.Application = application;
            this.Project = project;
            LeftPane = this.Application.LeftPaneViewModel;
            RightPane = this.Application.RightPaneViewModel;
            BottomPane = this.Application.BottomPaneViewModel;
        }

        public IAtlasTaskPane FindPane(TaskPaneId id)
        {
            switch (id)
            {
                case TaskPaneId.Left:
                    return LeftPane;
                case TaskPaneId.Right:
                    return RightPane;
                case TaskPaneId.Bottom:
                    return BottomPane;
                default:
                    return null;
            }
        }

        public IAtlasTaskPane CreatePane(TaskPaneId id)
        {
            return FindPane(id);
        }

        public object Context { get; set; }

        /// <summary>
        /// Only clears Visible, so the panes stay cached and a later FindPane returns the same
        /// instances.
        /// </summary>
        public void ClosePanes()
        {
            LeftPane.Visible = false;
            RightPane.Visible = false;
            BottomPane.Visible = false;
        }
    }
}
